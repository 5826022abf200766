namespace ConfigUtil
{
    public class ExceptionLoadConfig : Exception
    {
        public ExceptionLoadConfig()
        {
        }

        public ExceptionLoadConfig(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
