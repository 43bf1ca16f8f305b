/////////////////////////////////////////////////////////////////////////
// Classe CMakeFileCDF_TVA
/////////////////////////////////////////////////////////////////////////

using System.ComponentModel;

namespace eCDFObjects
{
    // Classe de type objet
    public class CMakeFileCDF_TVA:BackgroundWorker
    {
        // Constructeur par défaut
        public CMakeFileCDF_TVA()
        {

        }

    } // fin de la classe

} // fin du domaine eCDFObjects
