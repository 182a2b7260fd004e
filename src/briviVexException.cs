/*
 * Base exception that pairs its message with a public errorTitle, which stays "Erro" unless the
 * two-argument constructor sets it.
 */
using System;

namespace View
{
    public class briviVexException : Exception
    {

        public string errorTitle = "Erro";
        public briviVexException(string errorMessage) :
           base(errorMessage)
        {
        }

        public briviVexException(string errorMessage, string errorTitle) :
           base(errorMessage)
        {
            this.errorTitle = errorTitle;
        }
    }

}
