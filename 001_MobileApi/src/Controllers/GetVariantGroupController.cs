/*
 * Returns every POS_Variant_Group row that has an item code, for GET api/GetVariantGroup. Each
 * becomes a VariantGroup holding the group code, name, item code and the minimum and maximum item
 * counts.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;

using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetVariantGroupController : ControllerBase
    {
        [HttpGet]
        public List<VariantGroup> Get()
        {

            List<VariantGroup> ListVariantGr = new List<VariantGroup>();

            DataSet dst = @global.getdataset("select * from POS_Variant_Group","tvl");

            foreach (DataRow row in dst.Tables[0].Rows)
            {
                // Rows whose Item_Code is NULL or empty are skipped. The other integer columns are
                // not checked, so an empty Grp_Code, Max_Item or Min_Item throws FormatException
                // and fails the request.
                if (row["Item_Code"].ToString() != "")
                {
                    VariantGroup Item = new VariantGroup();

                    Item.Grp_Code = Convert.ToInt32(row["Grp_Code"].ToString());
                    Item.Grp_Name = row["Grp_Name"].ToString();
                    Item.Item_Code = Convert.ToInt32(row["Item_Code"].ToString());
                    Item.Max_Item = Convert.ToInt32(row["Max_Item"].ToString());
                    Item.Min_Item = Convert.ToInt32(row["Min_Item"].ToString());

                    ListVariantGr.Add(Item);
                }

            }

            return ListVariantGr;
        }
    }
}
