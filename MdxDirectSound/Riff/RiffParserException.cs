namespace GalroRel.Riff
{
    using System;
    /// <summary>Thrown by RiffParser for a file that it can't parse, saying what was wrong.</summary>
    public class RiffParserException : Exception
    {
        public RiffParserException(string message) : base(message)
        {
        }
    }
}
