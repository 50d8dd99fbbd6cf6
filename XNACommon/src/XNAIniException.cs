/*
 * Exception type the ini reader uses for missing files, parse errors, invalid values and an unset
 * section.
 */
using System;
using Microsoft.Xna.Framework.Storage;


namespace XNACommon
{
    public class XNAIniException : Exception
    {
        public XNAIniException()
        {
        }

        public XNAIniException(string message)
            : base(message)
        {
        }

        public XNAIniException(string message, Exception e)
            : base(message, e)
        {
        }
    }
}
