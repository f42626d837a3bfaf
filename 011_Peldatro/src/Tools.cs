/*
 * Static helpers that list an enum type's values as a typed sequence and open the shell's mail
 * handler for an address.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro
{
    public static class Tools
    {
        /// <summary>
        /// The constraints cannot restrict EnumType to enums, so a runtime check rejects other
        /// types.
        /// </summary>
        public static IEnumerable<EnumType> GetEnumValues<EnumType>() where EnumType : IComparable, IFormattable, IConvertible
        {
            var enumType = typeof (EnumType);

            // Because this is an iterator, the check and its ArgumentException run only when
            // enumeration begins, not at the call.
            if(enumType.IsEnum.Not())
            {
                var mesg = "Type {0} is not enum".Set(enumType);
                throw new ArgumentException(mesg);
            }
            
            foreach(var value in Enum.GetValues(enumType))
                yield return (EnumType)value;
        }

        public static void LaunchDefaultMailClient(string mailbox)
        {
            try
            {
                System.Diagnostics.Process.Start("mailto:" + mailbox);
            }
            catch(Exception e)
            {
                // The failure is published rather than rethrown, so the caller sees no exception.
                ExceptionManager.Publish(new MailClientIsNotExistException(e));
            }
        } 
    }
}
