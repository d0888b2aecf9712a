using System;

namespace GalsaRel.LobbyCentral.AppServer.Remoting
{
    /// <summary>
    /// Structure for a custom form field
    /// </summary>
    [Serializable]
    public class CustomFieldDS
    {
        /// <summary>
        /// Whether or not to show the field on the screen
        /// </summary>
        public Boolean Enabled { get; set; }
        /// <summary>
        /// Field ID in the database
        /// </summary>
        public Int32 FieldID { get; set; }
        /// <summary>
        /// name of field. NOTE: can not contain spaces or special characters
        /// </summary>
        public String FieldName { get; set; }
        /// <summary>
        /// Whether or not field is required
        /// </summary>
        public Boolean IsRequired { get; set; }
        /// <summary>
        /// Screen the field location
        /// </summary>
        public ScreenTypeID ScreenID { get; set; }

        public CustomFieldType FieldType { get; set; }
        
        public CustomFieldValue FieldValue { get; set; }

        /// <summary>
        /// New fields default to Text with an empty value holder, so FieldValue is never null after
        /// construction.
        /// </summary>
        public CustomFieldDS()
        {
            FieldType = CustomFieldType.Text;
            this.FieldValue = new CustomFieldValue();
        }
    }
}
