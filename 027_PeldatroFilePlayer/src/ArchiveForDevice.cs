/*
 * Keeps, for one device, a sorted list of time tags and, for each tag, a file name and the list of
 * archive types seen at that time. The first AddTimeTag call for a tag fixes its file name; later
 * calls for the same tag can only add new archive types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Generic;

namespace Peldatro.FilePlayer
{
   public class ArchiveForDevice
   {
       public string deviceName=string.Empty;
       List<TimeSpan> timeTags=new List<TimeSpan>();
       Hashtable files = new Hashtable();
       Hashtable archiveTypes = new Hashtable();
       public ArchiveForDevice(String deviceName)
       {
           this.deviceName = deviceName;
       }
       /// <summary>
       /// The Contains check keeps each tag once, so the Hashtable Add calls never meet a duplicate
       /// key. For example, adding (10s, "a", 1) and then (10s, "b", 2) leaves file "a" with types
       /// [1, 2].
       /// </summary>
       public void AddTimeTag(TimeSpan timeTag,String fileName,int archiveType)
       {
           if (!timeTags.Contains(timeTag))
           {
               timeTags.Add(timeTag);
               timeTags.Sort();
               files.Add(timeTag, fileName);
               archiveTypes.Add(timeTag, new List<Int32>(new Int32[]{archiveType}));
           }
           else
           {
               List<Int32> archiveTypeList=(List<Int32>)archiveTypes[timeTag];
               if (!archiveTypeList.Contains(archiveType))
               {
                   archiveTypeList.Add(archiveType);
               }
               
           
           }
         
          
       }
       /// <summary>
       /// Returns null for an unknown tag. For a known tag it returns the stored list itself, so a
       /// caller that changes it changes the archive's data.
       /// </summary>
       public List<Int32> GetArchiveType(TimeSpan timeTag)
       {
           if (!archiveTypes.Contains(timeTag))
           {
               return null;
           }
           else
           {
               return (List<Int32>)archiveTypes[timeTag];
           }
       }
   }
}
