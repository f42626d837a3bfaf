/*
 * Describes programmable output contacts: a contact kind enumeration whose members carry a caption
 * and a name, and an interface exposing a contact's number, kind, title, enablement, closure flag
 * and closure duration.
 */
using System;
using VideoSource;
namespace Peldatro.Camera
{
    [Serializable]
    public enum TypeContact
    {
        [Title("TurnOn")]
        [Name("Alarm")]
        Alarm,
        [Title("Open")]
        [Name("Barrier")]
        Barrier,
        [Title("Open")]
        [Name("Gate")]
        Gate,
        [Title("TurnOn")]
        [Name("Lamp")]
        Lamp,
        [Title("Open")]
        [Name("Key")]
        Key,
        // the contact kinds of the B-series settings, with the captions of the types they stand for
        [Title("Open")]
        [Name("Key")]
        NormallyClosed = Key,
        /// <summary>
        /// These aliases share numbers with Barrier (1) and Alarm (0) and copy the attributes of
        /// those members, so looking up Title or Name by either identifier gives the same captions.
        /// </summary>
        [Title("Open")]
        [Name("Barrier")]
        NormallyOpened = Barrier,
        [Title("Open")]
        [Name("Barrier")]
        ImpulseEnable = Barrier,
        [Title("TurnOn")]
        [Name("Alarm")]
        Virtual = Alarm,
        [Title("TurnOn")]
        [Name("Alarm")]
        ImpulseDisable = Alarm
    }

    public interface IOutputContactProgram: ICloneable
    {
        int NumberContact { get; }
        TypeContact Type { get; set; }
        string Title { get; set; }
        bool Enabled { get;}
        bool Closure { get;}
        UInt32 DurationClosure { get; }
    }
}
