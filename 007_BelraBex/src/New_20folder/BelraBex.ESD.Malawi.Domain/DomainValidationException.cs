/*
 * Exception raised when a domain rule fails; it carries only a message.
 */
using System;

namespace BelraBex.ESD.Malawi.Domain;

internal class DomainValidationException(string pMessage) : Exception(pMessage);
