/*
 * Mutable holder for one time value, shared and locked by reference.
 */
using System;

namespace Peldatro.ErrorHandling
{
    class LastPublishTime
    {
        public DateTime lastPublishTime = DateTime.MinValue;
    }
}
