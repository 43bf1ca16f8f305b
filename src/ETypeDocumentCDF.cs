/*
 * Declares two internal enums of document types, one with three values and one with four. Neither
 * sets explicit numbers, so each value's integer follows its declaration order, starting at zero.
 */
#region Using directives

using eCDFObjects.Data;

#endregion

namespace eCDFObjects
{
    //------------------------------------------------------------------------------
    internal enum ETypeDocumentCDF_CAN
    {
        /// <summary>
        /// Being first, ecanDocumentComplet is 0, which is also the value an unset
        /// ETypeDocumentCDF_CAN field holds.
        /// </summary>
        ecanDocumentComplet,            //... DocumentComplet
        ecanDocumentAbrege,             //... DocumentAbrege
        ecanDocumentSoParFi             //... DocumentSoParFi
    }
    //------------------------------------------------------------------------------
    internal enum ETypeDocumentCDF_TVA
    {
        /// <summary>
        /// Likewise, etvaDeclarationMensuelle is 0 and etvaDeclarationAnnuelleSimplifiee is 3.
        /// </summary>
        etvaDeclarationMensuelle,               //... DeclarationMensuelle
        etvaDeclarationTrimestrielle,           //... DeclarationTrimestrielle
        etvaDeclarationAnnuelle,                //... DeclarationAnnuelle
        etvaDeclarationAnnuelleSimplifiee       //... DeclarationAnnuelleSimplifiee
    }
    //------------------------------------------------------------------------------
}
