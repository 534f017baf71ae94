namespace SmartPrint
{
    using System;
    using System.Drawing.Printing;
    using System.Data;

    partial class BillPrint
    {
        private string findcompanyName(string company)
        {
            string catname = "";
            // Null ids become an empty string and single quotes are doubled so the id stays inside
            // the quoted SQL literal.
            DataSet set = global.GetDataset("select name from fo_company_master where ID='" + (company ?? "").Replace("'", "''") + "'", "tbl");
            // With several matching rows the last one wins; with none the empty text is returned.
            foreach (DataRow rw in set.Tables[0].Rows)
            {
                catname = rw[0].ToString();
            }
            return catname;
        }
        private string findcatName(string catid)
        {
            string catname = "";
            // Same quoting rule as the company lookup.
            DataSet set = global.GetDataset("select Grp_Desc from POS_Group_Mst where ID='" + (catid ?? "").Replace("'", "''") + "'", "tbl");

            foreach (DataRow rw in set.Tables[0].Rows)
            {
                catname = rw[0].ToString();
            }

            return catname;
        }
    }

}
