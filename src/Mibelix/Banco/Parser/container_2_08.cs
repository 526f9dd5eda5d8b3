using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using static System.Security.Cryptography.X509Certificates.StoreName;
using static System.Security.Cryptography.X509Certificates.StoreLocation;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Members take implicit values 0 and 1, so reordering swaps credit and debit.
    /// </summary>
    public enum mibelixGutLastKennung
    { dorneDexGutschrift, 
      dorneDexLastschrift,
      Gutschrift = dorneDexGutschrift,
      Lastschrift = dorneDexLastschrift }

    public enum mibelixXMLFormat
    { standard,
        container,
        epc_iso,
        // Sammel- und EBICS-Dateien sind Standard-pain-Dateien.
        Sammel = standard,
        EBICS = standard }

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
        anlage_3_2_4 = 4,
        // Namen der Aufrufer nach der Version der DFÜ-Anlage 3, zugeordnet nach dem pain-Format,
        // das der jeweilige Zweig schreibt: 2.0 = pain.001.001.02, 2.5 = .002.02, 2.6 = .002.03,
        // 2.7 = pain.008.003.02, 3.0 = pain.001.003.03, 3.1 und EBICS = pain.001.001.03.
        ATSEPAV20 = anlage_3_2_3,
        ATSEPAV25 = anlage_3_2_4,
        ATSEPAV26 = anlage_3_2_5,
        ATSEPAV27 = anlage_3_2_7,
        ATSEPAV30 = anlage_3_2_9,
        ATSEPAV31 = anlage_3_3_1,
        Version_08 = anlage_3_3_1 }
}
