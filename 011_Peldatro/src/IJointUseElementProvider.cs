/*
 * Gets and replaces a holder's shared element through explicit methods.
 */
namespace Peldatro
{
    public interface IJointUseElementProvider
    {
        IJointUseElement GetJointUseElement();
        void SetJointUseElement(IJointUseElement value);
    }
}
