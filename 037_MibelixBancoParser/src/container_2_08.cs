using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

using static System.Security.Cryptography.X509Certificates.StoreName;
using static System.Security.Cryptography.X509Certificates.StoreLocation;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Members take implicit values 0 and 1, so reordering swaps credit and debit.
    /// </summary>
    public enum mibelixGutLastKennung
    { dorneDexGutschrift, 
      dorneDexLastschrift }

    public enum mibelixXMLFormat
    { standard,
        container,
        epc_iso }

    /// <summary>
    /// Values follow the annex revision, so anlage_3_2_4 keeps 4 though declared last, and 3.3.0
    /// continues the sequence as 10; changing values alters stored or compared versions.
    /// </summary>
    public enum mibelixXMLVersion
    { anlage_3_2_3 = 3,
        anlage_3_2_5 = 5,
        anlage_3_2_6 = 6,
        anlage_3_2_7 = 7,
        anlage_3_2_8 = 8,
        anlage_3_2_9 = 9,
        anlage_3_3_0 = 10,
        anlage_3_3_1 = 11,
        anlage_3_2_4 = 4 }
}
