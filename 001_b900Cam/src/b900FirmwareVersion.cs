/*
 * Parses B900 firmware version strings into numeric levels for the base FirmwareVersion, and
 * reports parse failures instead of throwing them.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using Peldatro;
using Peldatro.Camera;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace b900Cam
{
    /// <summary>
    /// Реализует формат версии прошивки для B900 камер.
    /// </summary>
    [Serializable]
    public class b900FirmwareVersion : FirmwareVersion
    {
        #region Constructors
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="b900FirmwareVersion" />.
        /// </summary>
        /// <param name="firmwareVersionString">Строка с версией прошивки</param>
        public b900FirmwareVersion(String firmwareVersionString) : base(firmwareVersionString)
        {
        }


        #endregion Constructors

        #region Methods
        /// <summary>
        /// Keeps only the text before the first space and splits it on dots, so 5.3.1.0.0.1 becomes
        /// levels 5, 3, 1, 0, 0, 1. An empty string, or any part that is not an unsigned integer,
        /// lands in the catch, is published as FirmwareVersionParseException and returns false.
        /// </summary>
        protected override bool OnParseString(String firmwareVersionString)
        {
            try
            {
                if (firmwareVersionString.IsNullOrEmpty())
                    throw new ArgumentException("firmwareVersionString");

                // Удаляем все лишнее из версии прошивки, например после версии идет текст: 1.10.0.14.0 (Mar  7 2011 19:22:51)
                var spaceIndex = firmwareVersionString.IndexOf(' ');
                if (spaceIndex > -1)
                    firmwareVersionString = firmwareVersionString.Substring(0, spaceIndex);

                var parts = firmwareVersionString.Split('.');

                Levels = parts.Select(i => uint.Parse(i)).ToArray();

                return true;
            }
            catch (Exception exp)
            {
                ExceptionManager.Publish(
                    new FirmwareVersionParseException(firmwareVersionString, this.GetType(), exp, PublishVariants.Default));
                return false;
            }
        }
        #endregion Methods

        #region IEquatable<FirmwareVersion> Members
        /// <summary>
        /// Both Equals overrides defer to the base comparison, so equality is decided by
        /// FirmwareVersion.
        /// </summary>
        public override Boolean Equals(FirmwareVersion other)
        {
            return base.Equals(other);
        }

        public override Boolean Equals(Object other)
        {
            return base.Equals(other);
        }
        #endregion IEquatable<FirmwareVersion> Members
    }
}
