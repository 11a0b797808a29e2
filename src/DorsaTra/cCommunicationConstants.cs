/*
 * Declares cCommunicationConstants, a class with no members.
 */
namespace DorsaTra
{
    class cCommunicationConstants
    {
    }
}
