/*
 * Maps a controller type to its number of output contacts: 1 for EmptyChannel and OneChannel, 3
 * for both three-channel types, and 0 for every other value, None included.
 */
namespace b900Cam
{
    using System;

    public static class Extensions
    {
        public static int GetNumberOfOutputContacts(this TypeController typeController)
        {
            Int32 result = 0;
            switch (typeController)
            {
                case TypeController.EmptyChannel:
                case TypeController.OneChannel:
                    result = 1;
                    break;
                case TypeController.ThreeChannel:
                case TypeController.ThreeChannelNC311P:
                    result = 3;
                    break;
            }
            return result;
        }
    }
}
