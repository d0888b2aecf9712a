/*
 * Stores routing rules as whole RuleDS objects serialized to JSON in the extDesc column of
 * lookup-table rows under RoutingRules. Reads deserialize extDesc and then overwrite LutItemID
 * with the row's own ID, so the returned ID always names the row it came from. GetRules loads
 * every rule row and filters by active flag and location in memory. WriteRule updates the row
 * named by LutItemID when one is found, and otherwise creates a new row.
 */
using GalsaRel.DatabaseManager;
using GalsaRel.LobbyCentral.AppServer.Remoting.DataStruct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;


namespace GalsaRel.LobbyCentral.AppServer.Remoting {

    /// <summary>
    /// Condition1 and Condition2 are typed Object, so after a JSON round trip they hold whatever
    /// the serializer builds from the stored value. That is not necessarily the type first
    /// assigned.
    /// </summary>
    [Serializable]
    public class RuleDS {
        public string RuleName { get; set; }
        public RuleType Qualifier { get; set; }
        public Object Condition1 { get; set; }
        public Object Condition2 { get; set; }
        public RuleCondition RuleCondition { get; set; }
        public RuleAction Action { get; set; }
        public int RouteToID { get; set; }
        public int RouteToSecondary { get; set; }
        public bool IsActive { get; set; }
        public int LutItemID { get; set; }
        public int LocationID { get; set; }
        public string LocationName { get; set; }
        public RuleDS() {
        }
    }


    public class FSRoutingRule : RBase {

        /** 
         * 
         * the rules
         * 
         * **/
        public RuleDS GetRule(int lutID) {
            // Returns null when the row is missing or its extDesc is empty.
            try {
                RuleDS  theRule = null;
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;

                LookupTableModel item = lookup.GetItem(lutID);

                if(item != null) {
                    if(!String.IsNullOrEmpty(item.ExtDesc)) {
                        System.Web.Script.Serialization.JavaScriptSerializer jsonSeriailzer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        theRule = jsonSeriailzer.Deserialize<RuleDS>(item.ExtDesc);
                        theRule.LutItemID = item.LutItemID;
                    }
                }
                return theRule;

            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

        /// <summary>
        /// Location 0 means no location filter.
        /// </summary>
        public List<RuleDS> GetRules(bool activeonly) {
            return GetRules(0, activeonly);
        }

        /// <summary>
        /// Keeps a rule when it passes both filters. For example, with activeonly true and
        /// locationID 3, an inactive rule is dropped, an active rule with LocationID 3 is kept, and
        /// an active rule with LocationID 0 is dropped. Unlike PopulateList, one malformed JSON row
        /// throws and aborts the whole list.
        /// </summary>
        public List<RuleDS> GetRules(int locationID, bool activeonly) {
            try {
                List<RuleDS> returnList = new List<RuleDS>();
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                DataView theView = lookup.GetItems(LUTTableID.RoutingRules).Tables[0].DefaultView;
                System.Web.Script.Serialization.JavaScriptSerializer jsonSeriailzer = new System.Web.Script.Serialization.JavaScriptSerializer();
                foreach(DataRowView dr in theView) {
                    string extDesc = dr["extDesc"].ToString();
                    if(!String.IsNullOrEmpty(extDesc)) {
                        RuleDS theRuleDS = jsonSeriailzer.Deserialize<RuleDS>(extDesc);
                        //check to see if this is active and the filter..
                        if((activeonly && theRuleDS.IsActive) || activeonly == false) {
                            //a locationID of 0 means all locations, otherwise only show the records with a matching location ID
                            if(locationID == 0 || locationID == theRuleDS.LocationID) {
                                // The row's lutID replaces whatever LutItemID was stored in the
                                // JSON.
                                theRuleDS.LutItemID = Convert.ToInt32(dr["lutID"]);
                                returnList.Add(theRuleDS);
                            }
                        }
                    }
                }
                return returnList;
            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}:{2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }

  
        /// <summary>
        /// The whole RuleDS is serialized, including LutItemID and LocationName. A LutItemID of 0
        /// or below, or one that finds no row, creates a new row. The new row's ID is not returned
        /// to the caller.
        /// </summary>
        public void WriteRule(RuleDS ruleDS) {
            try {
                System.Web.Script.Serialization.JavaScriptSerializer jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                LookupTableModel rule = null;
                LookupTable lookup = new LookupTable();
                lookup.PrimaryConnect = PrimaryConnect;
                if(ruleDS.LutItemID > 0) {
                    rule = lookup.GetItem(ruleDS.LutItemID);
                }
                if(rule == null) {                    
                    rule = new LookupTableModel();
                    rule.LutTableID = (int)LUTTableID.RoutingRules;
                    rule.ItemName = "Rule";
                    rule.ItemStatus = 1;
                    rule.ItemValue = "";
                }
                rule.ExtDesc = jsonSerializer.Serialize(ruleDS);
                lookup.WriteLUTItem(rule);

            }
            catch (Exception e) {
                throw new Exception(String.Format("{0}.{1}: {2} {3}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, e.Message, e.StackTrace));
            }
        }
    }

}
