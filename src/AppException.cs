using System;

namespace cryptows.classes
{
    // The error the classes report to the caller, carrying only a message.
    public class AppException : Exception
    {
        public AppException(string message) : base(message)
        {
        }
    }
}
