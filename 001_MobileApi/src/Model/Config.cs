/*
 * Holds two on/off settings, TSO and ViewOrderPopUp.
 */
using System.Net.Mail;

namespace MobileApi.Model
{
    public class Config
    {
        public bool TSO { get; set; }
        public bool ViewOrderPopUp { get; set; }
    }
}
