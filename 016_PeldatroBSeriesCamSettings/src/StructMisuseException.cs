using System;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Thrown when a generic config read is asked for a struct other than the one its command
    /// returns; T is the struct the command expects.
    /// </summary>
    [Serializable]
    public class StructMisuseException<T> : DifferentPublishException where T : struct
    {
        public StructMisuseException()
            : base(string.Format("Команда SDK возвращает структуру {0}, запрошен другой тип.", typeof(T).Name))
        {
        }
    }
}
