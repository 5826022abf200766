using Serilog.Core;

namespace BranoVio
{
  internal class Constants
  {
    public static Logger logger = null;
  }
}
