/*
 * Exception subclass whose only constructor passes its message to System.Exception.
 */
namespace LANDAREL
{
    public class SerialException : System.Exception
    {
        public SerialException(string msg) : base(msg)
        {
        }
    }
}
