/*
 * Names the two ways a true or false setting can be worded.
 */
namespace Peldatro.NSeries
{
    public enum BoolFormat 
    {
        YesNo,
        OnOff
    }
}
