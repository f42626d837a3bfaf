/*
 * Offset and length of one send-buffer region, handed to a write callback.
 */
namespace Peldatro.Net
{
  public class SendState
  {
    public int usedBeg;
    public int length;
    public SendState(int usedBeg, int length)
    {
      this.usedBeg=usedBeg;
      this.length=length;
    }
  }
}
