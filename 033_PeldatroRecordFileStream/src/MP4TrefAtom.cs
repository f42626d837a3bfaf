/*
 * Models a track reference container and its reference-type children, of which only the sync type
 * gets a class of its own. AddChild caches an MP4SyncAtom child so RelationTrack can report the
 * first track id it lists. MP4TrrtBaseAtom.Parse reads its whole body as consecutive 4-byte track
 * ids. Both ToByteArray overrides emit only what base.ToByteArray returns.
 */
using System;
using System.IO;

namespace Peldatro.RecordFileStream
{
    ////////////////////////////////////////////////////////////////////////////////
    //  Track Reference Atom
    //
    //  Atom type:  "tref"
    //  Container:  Track Atom (trak) 
    //  Mandatory:  No
    //  Quantity:   Zero or one
    //
    //  This atom is an atom container for track reference type atoms. A track may
    //  have multiple tref-derived atoms, each identifying a reference from that track
    //  to another track or tracks.

    public class MP4TrefAtom : MP4Atom
    {
        /// <summary>
        /// Only the first listed id is reported; 0 stands for no sync child or an empty list.
        /// </summary>
        public int RelationTrack
        {
            get
            {
                if (syncAtom == null || syncAtom.TrackIds == null || syncAtom.TrackIds.Count <= 0)
                    return 0;

                return syncAtom.TrackIds[0];
            }
        }

        public MP4TrefAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        public MP4TrefAtom()
            : base("tref")
        {
        }

        /// <summary>
        /// A later sync child replaces the cached earlier one.
        /// </summary>
        public override void AddChild(MP4Atom child)
        {
            base.AddChild(child);
            if (child is MP4SyncAtom)
                syncAtom = (MP4SyncAtom)child;
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = base.ToByteArray();
                stream.Write(buffer, 0, buffer.Length);
                return stream.ToArray();
            }
        }

        #region Child members

        MP4SyncAtom syncAtom;

        #endregion
    }

    ////////////////////////////////////////////////////////////////////////////////
    //  Track Reference Types Atoms
    //  data structure for atom : hint,cdsc,font,hind,vdep,vplx,subt(sync)

    public class MP4TrrtBaseAtom : MP4Atom
    {
        public MP4TrrtBaseAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }

        protected override void Parse(byte[] buffer, string streamName)
        {
            // Integer division drops trailing bytes: a 10-byte body gives 2 ids and ignores the
            // last 2 bytes, and an empty body gives an empty list.
            int trefCount = buffer.Length / 4;
            int bufferPosition = 0;
            trackIds = new System.Collections.Generic.List<int>(trefCount);
            for (int i = 0; i < trefCount; i++)
            {
                trackIds.Add((int)VideoSource.ToolsClass.ReadBytes(buffer, ref bufferPosition, 4));
            }
        }

        public override byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer = base.ToByteArray();
                stream.Write(buffer, 0, buffer.Length);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Null until Parse has run.
        /// </summary>
        public System.Collections.Generic.List<int> TrackIds
        {
            get { return trackIds; }
        }

        #region Data members

        protected System.Collections.Generic.List<int> trackIds;

        #endregion
    }

    /// <summary>
    /// Adds nothing to the base; its type alone lets MP4TrefAtom recognize and cache it.
    /// </summary>
    public class MP4SyncAtom : MP4TrrtBaseAtom
    {
        #region "Construction"
        public MP4SyncAtom(string id, long size, long position)
            : base(id, size, position)
        {
        }
        #endregion //"Construction"
    }
}
