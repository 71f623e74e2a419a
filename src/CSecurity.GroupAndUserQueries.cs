using System;
using System.Collections;
using System.Text;
using System.Data;
using WrenchSrvShared;

namespace WrenchBizLogic
{
    public partial class CSecurity
    {
        private void CreateQueryForUserGroupforObject(int iGroupCode, int iObject, int iObject_Type, int iObjectId,
                                                      int iInheritance, int iMulty, int iApplyTo_CurrentGenoObjects,
                                                      DataRow oSelectedRow, DataSet rdsLevels, ref ArrayList oQuery,
                                                      ref CDBManager oDBManager)
        {
            StringBuilder esbuilder = null;
            string esValues = string.Empty;
            string esInvalidValues = string.Empty;
            string esSelectQuery = string.Empty;
            try
            {
                if (iApplyTo_CurrentGenoObjects == 0)
                {
                    if (iObjectId > 0)
                    {
                        if (oSelectedRow != null)
                        {
                            for (int iCounter = 0; iCounter < oSelectedRow.Table.Columns.Count; iCounter++)
                            {
                                if (oSelectedRow.Table.Columns[iCounter].ColumnName != "IS_MODIFIED" && oSelectedRow.Table.Columns[iCounter].ColumnName != "IS_INHERITED" &&
                                    oSelectedRow.Table.Columns[iCounter].ColumnName != "OBJECT_ID" && oSelectedRow.Table.Columns[iCounter].ColumnName != "OBJECT_TYPE")
                                {
                                    if (iMulty == 1)
                                    {
                                        if (oSelectedRow[iCounter].ToString() == "0" || oSelectedRow[iCounter].ToString() == "1")
                                        {
                                            if (esValues.Length == 0)
                                            {
                                                if (oSelectedRow[iCounter].ToString().Length > 0)
                                                    esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                            }
                                            else
                                            {
                                                if (oSelectedRow[iCounter].ToString().Length > 0)
                                                    esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (esValues.Length == 0)
                                        {
                                            if (oSelectedRow[iCounter].ToString().Length > 0)
                                                esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                            else
                                                esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = 2 ,";

                                        }
                                        else
                                        {
                                            if (oSelectedRow[iCounter].ToString().Length > 0)
                                                esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                            else
                                                esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = 2 ,";

                                        }
                                    }
                                }
                            }


                            if (esValues.Length > 0)
                            {
                                esValues = esValues.Substring(0, esValues.Length - 1);
                                esbuilder = new StringBuilder();
                                esbuilder.Append("if not exists (select distinct OBJECT_ID from SEC_OBJECT_USER_GRP where OBJECT_ID =" + iObjectId + "and user_group_id=" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + ")");
                                esbuilder.Append("insert into SEC_OBJECT_USER_GRP(OBJECT_ID,user_group_id,object_type,is_modified)VALUES(" + iObjectId + "," + iGroupCode + "," + iObject_Type + ",0)");
                                esbuilder.Append("update SEC_OBJECT_USER_GRP set " + esValues + ",is_modified =" + iObjectId + " where OBJECT_ID =" + iObjectId + " and USER_GROUP_ID =" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + " ");
                            }
                        }
                        if (esbuilder != null && esbuilder.Length > 0)
                        {
                            oQuery.Add(esbuilder.ToString());
                        }
                    }
                }
                else if (iApplyTo_CurrentGenoObjects == 1)
                {
                    DataSet rds = null;
                    if (iObject_Type == (int)SecurityObjectType.Documents)
                    {
                        string[] sQueryarray = new string[1];
                        rds = new DataSet();
                        sQueryarray[0] = "SELECT IDOC_ID FROM DOC_INFO WHERE GENO_KEY = (SELECT TOP 1 GENO_KEY FROM DOC_INFO WHERE IDOC_ID = " + iObjectId + ")";
                        rds = oDBManager.GetData(sQueryarray);
                    }
                    if (rds != null && rds.Tables.Count > 0 && rds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < rds.Tables[0].Rows.Count; i++)
                        {
                            esValues = string.Empty;
                            iObjectId = -1;
                            int.TryParse(rds.Tables[0].Rows[i]["IDOC_ID"].ToString(), out iObjectId);
                            if (iObjectId > 0)
                            {
                                if (oSelectedRow != null)
                                {
                                    for (int iCounter = 0; iCounter < oSelectedRow.Table.Columns.Count; iCounter++)
                                    {
                                        if (oSelectedRow.Table.Columns[iCounter].ColumnName != "IS_MODIFIED" && oSelectedRow.Table.Columns[iCounter].ColumnName != "IS_INHERITED" &&
                                            oSelectedRow.Table.Columns[iCounter].ColumnName != "OBJECT_ID" && oSelectedRow.Table.Columns[iCounter].ColumnName != "OBJECT_TYPE")
                                        {
                                            if (iMulty == 1)
                                            {
                                                if (oSelectedRow[iCounter].ToString() == "0" || oSelectedRow[iCounter].ToString() == "1")
                                                {
                                                    if (esValues.Length == 0)
                                                    {
                                                        if (oSelectedRow[iCounter].ToString().Length > 0)
                                                            esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                                    }
                                                    else
                                                    {
                                                        if (oSelectedRow[iCounter].ToString().Length > 0)
                                                            esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (esValues.Length == 0)
                                                {
                                                    if (oSelectedRow[iCounter].ToString().Length > 0)
                                                        esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                                    else
                                                        esValues = QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = 2 ,";
                                                }
                                                else
                                                {
                                                    if (oSelectedRow[iCounter].ToString().Length > 0)
                                                        esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = " + FormatPermissionValue(oSelectedRow[iCounter].ToString()) + ",";
                                                    else
                                                        esValues = esValues + QuoteColumnName(oSelectedRow.Table.Columns[iCounter].ColumnName) + " = 2 ,";

                                                }
                                            }
                                        }
                                    }


                                    if (esValues.Length > 0)
                                    {
                                        esValues = esValues.Substring(0, esValues.Length - 1);
                                        esbuilder = new StringBuilder();
                                        esbuilder.Append("if not exists (select distinct OBJECT_ID from SEC_OBJECT_USER_GRP where OBJECT_ID =" + iObjectId + "and user_group_id=" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + ")");
                                        esbuilder.Append("insert into SEC_OBJECT_USER_GRP(OBJECT_ID,user_group_id,object_type,is_modified)VALUES(" + iObjectId + "," + iGroupCode + "," + iObject_Type + ",0)");
                                        esbuilder.Append("update SEC_OBJECT_USER_GRP set " + esValues + ",is_modified =" + iObjectId + " where OBJECT_ID =" + iObjectId + " and USER_GROUP_ID =" + iGroupCode + "and OBJECT_TYPE=" + iObject_Type + " ");
                                    }
                                }
                                if (esbuilder != null && esbuilder.Length > 0)
                                {
                                    oQuery.Add(esbuilder.ToString());
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                esbuilder = null;
            }
        }

        private void GetUserBasedSecurity(DataSet rdsUserSecurity, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            int iObject_Type = 0;
            int iObject = 0;
            int _applyToSameLevels = 0;
            int _applytoInheritance = 0;
            int _genokey = 0;
            int _applytoAllCGO = 0;
            string _logiName = string.Empty;
            int _multy = 0;
            DataRow[] dr = null;
            string[] squery = null;
            string squery2 = string.Empty;
            DataSet rds = null;
            DataSet ds = null;
            int _level = -1;
            try
            {
                if (rdsUserSecurity != null && rdsUserSecurity.Tables.Count > 0 && rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows.Count > 0 &&
                    rdsUserSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Rows.Count > 0)
                {
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_SAME_LGS"].ToString(), out _applyToSameLevels);
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_INHERITANCE"].ToString(), out _applytoInheritance);
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["SEC_TYPE"].ToString(), out iObject);
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["GENO_OBJECT_ID"].ToString(), out _genokey);
                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["OBJECT_TYPE"].ToString(), out iObject_Type);
                    squery = new string[3];
                    rds = new DataSet();
                    if (_applyToSameLevels == 1)
                    {
                        if (iObject_Type == (int)SecurityObjectType.Project)
                            _level = 5;
                        else if (iObject_Type == (int)SecurityObjectType.ProductStructure)
                            _level = 8;
                        else if (iObject_Type == (int)SecurityObjectType.Documents)
                            _level = 0;
                        else if (iObject_Type == (int)SecurityObjectType.Task)
                            _level = 1;
                        else if (iObject_Type == (int)SecurityObjectType.Part)
                            _level = 2;
                        squery[0] = " SELECT GY.GENO_KEY FROM GENEALOGY  GY  INNER JOIN  (SELECT LEVEL_NUMBER,LEVEL_CODE,GENO_KEY FROM GENEALOGY WHERE GENO_KEY =" + _genokey + "AND OBJECT =" + _level + ")  DS ON DS.LEVEL_NUMBER = GY.LEVEL_NUMBER AND DS.LEVEL_CODE = GY.LEVEL_CODE";
                        rds = oDBManager.GetData(squery);
                    }

                    for (int i = 0; i < rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows.Count; i++)
                    {
                        _logiName = rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[i]["GU_NAME"].ToString();
                        int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[i]["IS_MULTY"].ToString(), out _multy);
                        int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[i]["SEC_INHERITANCE"].ToString(), out _applytoInheritance);
                        dr = null;
                        dr = rdsUserSecurity.Tables["SEC_RIGHTS_DEF_PROP"].Select("LOGIN_NAME='" + CTools.CompileSQL(_logiName) + "'");
                        if (dr != null && dr.Length > 0)
                        {
                            if (_applyToSameLevels == 1)
                            {
                                if (rds != null && rds.Tables.Count > 0 && rds.Tables[0].Rows.Count > 0)
                                {
                                    foreach (DataRow _R in rds.Tables[0].Rows)
                                    {
                                        if (_applytoInheritance == 2)//inheritance for future rows
                                        {
                                            CollectGenealogyLevels(_applytoInheritance, Convert.ToInt32(_R["GENO_KEY"].ToString()), iObject_Type, ref ds, ref oDBManager);
                                        }
                                        CreateQueryForUser(_logiName, iObject, iObject_Type, Convert.ToInt32(_R["GENO_KEY"].ToString()), _applytoInheritance, _multy, dr[0], ds, ref oQuery, ref oDBManager);
                                    }
                                }
                            }
                            else
                            {
                                if (iObject == 1)//genealogy
                                {
                                    if (_applytoInheritance == 2)//inheritance for future rows
                                    {
                                        CollectGenealogyLevels(_applytoInheritance, _genokey, iObject_Type, ref ds, ref oDBManager);
                                    }
                                    CreateQueryForUser(_logiName, iObject, iObject_Type, _genokey, _applytoInheritance, _multy, dr[0], ds, ref oQuery, ref oDBManager);
                                }
                                if (iObject == 2)//specimen,Documents,Record
                                {
                                    int.TryParse(rdsUserSecurity.Tables["SEC_RES_PROPERTY"].Rows[0]["APPLY_TO_ALL_CGO"].ToString(), out _applytoAllCGO);
                                    CreateQueryForUserforObject(_logiName, iObject, iObject_Type, _genokey, _applytoInheritance, _multy, _applytoAllCGO, dr[0], ds, ref oQuery, ref oDBManager);
                                }
                            }
                        }
                    }

                }
            }
            finally
            {
                rds = null;
                ds = null;
                squery = null;
            }
        }

        private void CreateQueryForUser(string sLogiName, int iObject, int iObject_Type, int iGenoKey, int iInheritance, int iMulty, DataRow oSelectedRow, DataSet rdsLevels, ref ArrayList oQuery, ref CDBManager oDBManager)
        {
            StringBuilder art = null;
            string aut = string.Empty;
            string[] dss = null;
            DataSet _rds = null;
            string _geno = string.Empty;
            string _value = string.Empty;
            bool _genober = false;
            try
            {
                if (iInheritance == (int)Security_Inheritance.From_Parent)
                {
                    _genober = true;
                    dss = new string[1] { " select * from SEC_GENEALOGY_USER  where  geno_key in(SELECT parent_geno_key  FROM   GENEALOGY WHERE  GENO_KEY =" + iGenoKey + ") and LOGIN_NAME ='" + CTools.CompileSQL(sLogiName) + "' AND OBJECT_TYPE=" + iObject_Type + "" };
                    _rds = oDBManager.GetData(dss);
                    if (_rds != null && _rds.Tables.Count > 0 && _rds.Tables[0].Rows.Count > 0)
                    {
                        CreateColumnsforUserorGroup(_rds.Tables[0].Rows[0], iMulty, iInheritance, _genober, ref aut);
                        if (aut.Length > 0)
                        {
                            aut = aut.Substring(0, aut.Length - 1);
                            art = new StringBuilder();
                            art.Append("if not exists (select distinct geno_key from SEC_GENEALOGY_USER where geno_key =" + iGenoKey + "and LOGIN_NAME='" + CTools.CompileSQL(sLogiName) + "' and OBJECT_TYPE=" + iObject_Type + ")");
                            art.Append("insert into SEC_GENEALOGY_USER(GENO_KEY,LOGIN_NAME,OBJECT_TYPE,IS_MODIFIED)values(" + iGenoKey + ",'" + CTools.CompileSQL(sLogiName) + "'," + iObject_Type + ",0)");
                            art.Append("update SEC_GENEALOGY_USER set " + aut + ",IS_MODIFIED =" + Convert.ToInt32(_rds.Tables[0].Rows[0]["IS_MODIFIED"].ToString()) + " where GENO_KEY =" + iGenoKey + " and LOGIN_NAME ='" + CTools.CompileSQL(sLogiName) + "' ");
                            art.Append("and OBJECT_TYPE =" + iObject_Type + " ");
                            art.Append("or (geno_key in(SELECT  geno_key ");
                            art.Append("FROM  SEC_GENEALOGY_USER ");
                            art.Append("WHERE  is_modified = " + iGenoKey + " ");
                            art.Append("AND login_name = '" + CTools.CompileSQL(sLogiName) + "' AND object_type = " + iObject_Type + ") and login_name ='" + CTools.CompileSQL(sLogiName) + "'and object_type =" + iObject_Type + ")");
                            _genober = false;
                        }
                    }
                }
                else if (iInheritance == (int)Security_Inheritance.To_Child)
                {
                    if (oSelectedRow != null)
                    {
                        CreateColumnsforUserorGroup(oSelectedRow, iMulty, iInheritance, _genober, ref aut);
                        if (aut.Length > 0)
                        {
                            aut = aut.Substring(0, aut.Length - 1);
                            art = new StringBuilder();
                            if (rdsLevels != null && rdsLevels.Tables.Count > 0 && rdsLevels.Tables[0].Rows.Count > 0)
                            {
                                for (int i = 0; i < rdsLevels.Tables[0].Rows.Count; i++)
                                {
                                    if (_geno.Length > 0)
                                        _geno = rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString();
                                    else
                                        _geno = _geno + "," + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString();

                                    art.Append("if not exists (select distinct GENO_KEY from SEC_GENEALOGY_USER where GENO_KEY =" + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString() + "and LOGIN_NAME='" + CTools.CompileSQL(sLogiName) + "'and OBJECT_TYPE=" + iObject_Type + ")");
                                    art.Append("insert into SEC_GENEALOGY_USER(GENO_KEY,LOGIN_NAME,OBJECT_TYPE,IS_MODIFIED)values(" + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString() + ",'" + CTools.CompileSQL(sLogiName) + "'," + iObject_Type + ",0)");
                                    art.Append("update SEC_GENEALOGY_USER set " + aut + ",IS_MODIFIED =" + iGenoKey + " where GENO_KEY =" + rdsLevels.Tables[0].Rows[i]["GENO_KEY"].ToString() + " and LOGIN_NAME ='" + CTools.CompileSQL(sLogiName) + "' ");
                                    art.Append("and OBJECT_TYPE =" + iObject_Type + " ");
                                }
                            }
                        }
                    }
                }
                if (iInheritance == (int)Security_Inheritance.None || _genober == true)
                {
                    if (oSelectedRow != null)
                    {
                        CreateColumnsforUserorGroup(oSelectedRow, iMulty, iInheritance, _genober, ref aut);
                        if (aut.Length > 0)
                        {
                            aut = aut.Substring(0, aut.Length - 1);
                            art = new StringBuilder();
                            art.Append("if not exists (select distinct geno_key from SEC_GENEALOGY_USER where geno_key =" + iGenoKey + "and login_name='" + CTools.CompileSQL(sLogiName) + "'and object_type=" + iObject_Type + ")");
                            art.Append("insert into SEC_GENEALOGY_USER(geno_key,login_name,object_type,is_modified)values(" + iGenoKey + ",'" + CTools.CompileSQL(sLogiName) + "'," + iObject_Type + ",0)");
                            art.Append("update SEC_GENEALOGY_USER set " + aut + ",is_modified =" + iGenoKey + " where geno_key =" + iGenoKey + " and login_name ='" + CTools.CompileSQL(sLogiName) + "'and object_type =" + iObject_Type + " ");
                            art.Append("or (geno_key in(SELECT  geno_key ");
                            art.Append("FROM  SEC_GENEALOGY_USER ");
                            art.Append("WHERE  is_modified = " + iGenoKey + " ");
                            art.Append("AND login_name = '" + CTools.CompileSQL(sLogiName) + "' AND object_type = " + iObject_Type + ") and login_name ='" + CTools.CompileSQL(sLogiName) + "'and object_type =" + iObject_Type + ")");
                        }
                    }
                }
                if (art != null && art.Length > 0)
                {
                    oQuery.Add(art.ToString());
                }
            }
            finally
            {
                art = null;
                dss = null;
            }
        }
    }
}
