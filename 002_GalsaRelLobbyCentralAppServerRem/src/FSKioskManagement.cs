/*
 * Declares serializable data shapes for kiosk settings: a full KioskProfile, and a short
 * KioskProfileItem carrying only id, name and token.
 */
using System;
using System.Collections.Generic;
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System.Web.Script.Serialization;


namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    [Serializable]
    public class KioskProfile
    {
        
        public string ProfileName { get; set; }
        public string CompanyID { get; set; }
        public string Token { get; set; }
        public int LocationID { get; set; }
        public List<int> Queues { get; set; }
        public bool HideServices { get; set; }
        public bool OnScreenKeyboard { get; set; }
        public bool CardSwipe { get; set; }
        public bool EmailNotification { get; set; }
        public bool PhoneNumCheckIn { get; set; }
        public String BackgroundOption { get; set; }

        public bool UseContentPages { get; set; }

        public Int32 LastNameCharLimit { get; set; }

        public int CardProfileId { get; set; }
        public double KeyboardButtonWidth { get; set; }
        public double KeyboardButtonHeight { get; set; }
        public double KeyboardMaxWidth { get; set; }

        /// <summary>
        /// Strings start empty and BackgroundOption starts as "1". Queues stays null, and numeric
        /// settings such as LastNameCharLimit, CardProfileId and the keyboard sizes start at 0.
        /// </summary>
        public KioskProfile()
        {
            this.ProfileName = "";
            this.CompanyID = "";
            this.Token = "";
            this.BackgroundOption = "1";
        }
    }

    [Serializable]
    public class KioskProfileItem
    {
        public int ProfileID { get; set; }

        public string ProfileName { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// Leaves every member at its default: ProfileID 0 and null strings, unlike KioskProfile.
        /// </summary>
        public KioskProfileItem()
        {
        }
    }
}
