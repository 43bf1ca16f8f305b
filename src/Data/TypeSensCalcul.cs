/*
 * Declares an internal enum of three values, with tscNone first and so equal to zero.
 */
#region Using directives



#endregion

namespace eCDFObjects.Data
{
    //------------------------------------------------------------------------------
    internal enum TypeSensCalcul 
    { 
        tscNone, 
        tscD_C, 
        tscC_D 
    };
    //------------------------------------------------------------------------------
}
