/*
 * Contract for a file server that ServiceMain starts and later stops.
 */
namespace ValnoZa.Server
{
    public interface IFTPServer
    {
        void start();
        void stop();
    }
}
