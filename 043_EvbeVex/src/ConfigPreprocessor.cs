/*
 * Scans every schedule task of every record directory in each configuration and replaces an end
 * time of exactly 23:59:00 on the fixed reference date with 23:59:59. It returns whether any task
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ControlInterface;
using Schedule;

namespace EvbeVex
{
   static class ConfigPreprocessor
   {
      static readonly DateTime uncorrectStopTime = new DateTime(2001, 1, 1, 23, 59, 00);
      static readonly DateTime correctStopTime = new DateTime(2001, 1, 1, 23, 59, 59);

      /// <summary>
      /// Throws on a null list, and an empty list returns false. The end time is passed by ref, so
      /// any correction is written back into each task.
      /// </summary>
      public static bool FixStopTimeOfScheduleRecord( List<Configuration> configs )
      {
         if( configs == null )
         {
            throw new ArgumentNullException( "configs" );
         }

         bool configsWasChanged = false;

         if( configs.Any() == false )
         {
            return configsWasChanged;
         }

         foreach( Configuration conf in configs )
         {
            foreach( RecordDirectory recDir in conf.targets )
            {
               foreach( ScheduleTask schedule in recDir.schedule )
               {
                  if( CorrectStopTimeOfScheduleRecord(ref schedule.EndTime) )
                  {
                     configsWasChanged = true;
                  }
               }
            }
         }

         return configsWasChanged;
      }

      private static bool CorrectStopTimeOfScheduleRecord( ref DateTime currentEndTime )
      {
         bool changed = false;

         // DateTime.Equals compares ticks and ignores Kind, so both the date and the seconds must
         // match exactly. For example, 23:59:30 on that date is left unchanged.
         if( currentEndTime.Equals( uncorrectStopTime ) )
         {
            currentEndTime = correctStopTime;
            changed = true;
         }

         return changed;
      }
   }
}
