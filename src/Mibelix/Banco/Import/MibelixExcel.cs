/*
 * Reads every worksheet of an Excel workbook through the Jet OLE DB provider into one DataSet.
 * Each sheet becomes a DataTable named after that sheet.
 */
using System.Data;
using System.Data.OleDb;

namespace Mibelix.Banco.Import
{
    public static class MibelixExcel
    {
        public static DataSet GetExcelDataSet(string excelFile, bool headers)
        {
            DataSet data = new DataSet();

            OleDbConnection con = new OleDbConnection();
            OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
            builder.DataSource = excelFile;
            builder.Provider = "Microsoft.Jet.OLEDB.4.0";
            // HDR=Yes takes the first row as column names; HDR=No leaves it as data and the
            // provider names the columns itself.
            if (headers)
                builder["Extended Properties"] = "Excel 8.0;HDR=Yes";
            else
                builder["Extended Properties"] = "Excel 8.0;HDR=No";
            con.ConnectionString = builder.ConnectionString;

            // GetOleDbSchemaTable needs an open connection, so Open must come before the schema
            // query.
            con.Open();

            // The fourth restriction filters on TABLE_TYPE, so only entries of type TABLE are
            // listed.
            DataTable dt = con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,new object[] { null, null, null, "TABLE" });
            
            foreach (DataRow dr in dt.Rows)
            {
                string schemaName = dr["Table_Name"].ToString();

                string sql = "SELECT * FROM [" + schemaName + "]";
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter(sql, con);
                // Fill creates or extends the DataTable with the sheet's name, so each sheet ends
                // up in its own table.
                dataAdapter.Fill(data, schemaName);
            }

            con.Close();

            return data;
        }
    }
}
