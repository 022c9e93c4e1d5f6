/*
 * Exception that carries only a message, which defaults to empty.
 */
using System;

namespace ZalnoLia
{
    public class DomainNameFormantException:Exception
    {
        public DomainNameFormantException(string message = "") :base(message)
        {

        }
    }
}
