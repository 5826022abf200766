namespace DeviceAddressRegister
{
    public class Constants
    {
        public static LogManager Log = new LogManager();
    }
}
