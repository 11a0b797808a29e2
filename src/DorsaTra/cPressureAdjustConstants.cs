    /*
     * Declares an internal class in the DorsaTra namespace that has no members.
     */
    namespace DorsaTra
{
    class cPressureAdjustConstants
    {

    }

}
