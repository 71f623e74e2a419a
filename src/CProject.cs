/*
 * Lists project orders for a login: the user's ENABLE_PROJ_SECURITY flag in USER_MSTR decides
 * between orders assigned to that login through ORDER_RES and every order with PROJECT_ENQUIRY =
 * 0. Each query runs on a new CDBManager, and the rows come back in the caller's DataSet with 1 or
 * -1 as status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WrenchSrvShared;

namespace WrenchBizLogic
{
    public class CProject
    {
        private CBaton oBaton;
        public CProject(ref CBaton roBaton)
        {
            this.oBaton = roBaton;
        }

        /// <summary>
        /// This method is used to get the list of projects
        /// </summary>
        /// <param name="rdsProjectList">returns projects</param>
        /// <param name="rlError">error  information</param>
        /// <param name="sLoginName">login name</param>
        /// <returns>returns 1 on success, -1 on failure</returns>
        public int GetListofProjects(ref DataSet rdsProjectList, ref List<string> rlError, string sLoginName)
        {
            string sQuery=string.Empty;            
            int iRetVal = -1;
            CDBManager oDbmanager;
            DataSet odsUserInfo = new DataSet();
            // Single quotes are doubled, so ab'c becomes ab''c inside the literal; a null login
            // concatenates as an empty string, giving LOGIN_NAME = ''.
            string sSafeLoginName = sLoginName == null ? null : sLoginName.Replace("'", "''");
            try
            {
                sQuery = "SELECT ENABLE_PROJ_SECURITY FROM USER_MSTR WHERE LOGIN_NAME ='" + sSafeLoginName + "'";
                oDbmanager = new CDBManager();
                odsUserInfo = oDbmanager.GetData(sQuery);
                sQuery = string.Empty;
                // Filtering applies only when a user row exists and its flag is non-empty and
                // equals 1; an empty flag or 0 gives the full list, and a non-numeric flag throws
                // into the catch.
                if (odsUserInfo != null && odsUserInfo.Tables.Count > 0 && odsUserInfo.Tables[0].Rows.Count > 0 && odsUserInfo.Tables[0].Rows[0]["ENABLE_PROJ_SECURITY"].ToString() != string.Empty && Convert.ToInt32(odsUserInfo.Tables[0].Rows[0]["ENABLE_PROJ_SECURITY"].ToString()) == 1)
                {
                    sQuery = "SELECT OM.ORDER_ID,ORDER_NO,ORDER_NAME,ORDER_DESC,STATUS,REV_SERIES_ID FROM ORDER_MASTER OM INNER JOIN ORDER_RES OS ON OM.ORDER_ID=OS.ORDER_ID WHERE PROJECT_ENQUIRY =0 AND OS.LOGIN_NAME='" + sSafeLoginName + "'";
                }
                else
                {
                    sQuery = "SELECT ORDER_ID,ORDER_NO,ORDER_NAME,ORDER_DESC,STATUS,REV_SERIES_ID FROM ORDER_MASTER WHERE PROJECT_ENQUIRY =0";
                }
                oDbmanager = new CDBManager();
                rdsProjectList = oDbmanager.GetData(sQuery);
                // Reached only after both queries return, so any exception leaves -1 and appends
                // the message and stack trace to rlError.
                iRetVal = 1;
            }
            catch (Exception exce)
            {
                rlError.Add(exce.Message);
                rlError.Add(exce.StackTrace.ToString());
            }
            finally
            {
                oDbmanager = null;
                odsUserInfo = null;
            }
            return iRetVal;
        }
    }
}
