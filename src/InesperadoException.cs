/*
 * Exception with a fixed generic message for unexpected errors; the exception passed in is not
 * stored.
 */
using System;

namespace View
{
    public class InesperadoException : briviVexException
    {

        public InesperadoException(Exception exception) :
            base("Ops! Ocorreu um erro inesperado.")
        {
        }
    }
}
