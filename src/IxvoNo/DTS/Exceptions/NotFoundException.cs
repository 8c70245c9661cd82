/*
 * A lookup that found nothing. ExceptionsLocalizator gives it the generic internal-error key.
 */
using System;

namespace IxvoNo.DTS.Exceptions
{
    public class NotFoundException : Exception
    {
        public NotFoundException() : base("not found") { }
        public NotFoundException(string message) : base(message) { }
    }
}
