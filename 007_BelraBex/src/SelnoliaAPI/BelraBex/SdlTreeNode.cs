/*
 * Creates a node for a venue's tree and inserts it into SdTreeNodes. appendNew fills the model,
 * picks an image index from which ids are set, takes a new id from a sequence, then looks up an
 * existing node to use as the parent. Only when that lookup finds a row does it call Append, which
 * builds the INSERT from the model and sets Saved from the affected-row count. Callers may pass
 * their own database handler and transaction; otherwise appendNew opens a handler and disposes it
 * when done.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BelraBex
{
    public class SdlTreeNode
    {
        public static async Task<SdlTreeNodeModel> appendNew(SdlTreeNodeModel pModel, int treeID, int venueID, int productTypeID, int productID, int packageRateNameID, string name, string descrip, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            pModel.Saved = false;
            // No handler passed means this method owns the connection: it opens one in the try
            // block and disposes it in finally, while a caller's handler is left open.
            bool doDispose = DB == null;
            pModel.VenueID = venueID;
            pModel.Name = name.Trim();
            if (descrip != null)
            {
                pModel.Description = descrip.Trim();
            }
            pModel.ParentNode = -1;
            pModel.ProductID = productID;
            pModel.ProductTypeID = productTypeID;
            pModel.PackageRateNameID = packageRateNameID;
            // Image index cases: only a rate name set (e.g. PackageRateNameID 5, ProductTypeID 0,
            // ProductID 0) gives 3; otherwise no product gives 2; a product gives 0.
            bool flag = pModel.PackageRateNameID > 0 && pModel.ProductTypeID <= 0 && pModel.ProductID <= 0;
            bool flag2 = pModel.ProductID <= 0;
            if (flag)
            {
                pModel.ImageIndex = 3;
            }
            else if (flag2)
            {
                pModel.ImageIndex = 2;
            }
            else
            {
                pModel.ImageIndex = 0;
            }
            
            // The id is taken before the parent lookup, so it is consumed even when no parent is
            // found and nothing is inserted.
            int newID = await SdlSequence.GetNextValue("SdTreeNodes");
            pModel.TreeNodeID = newID;
            
            string sql;
            // Rate-name-only and product-less nodes look for the venue's root node in this tree
            // (ParentNode=-1); product nodes look for a node with no product and the same product
            // type.
            bool flag3 = pModel.PackageRateNameID > 0 && pModel.ProductTypeID <= 0 && pModel.ProductID <= 0;
            if (flag3)
            {
                sql = "SELECT TOP 1 TreeNodeID FROM SdTreeNodes WITH (NOLOCK) WHERE TreeNumber=" + treeID.ToString() + " AND VenueID=" + venueID.ToString() + " AND ParentNode=-1";
            }
            else
            {
                bool flag4 = pModel.ProductID <= 0;
                if (flag4)
                {
                    sql = "SELECT TOP 1 TreeNodeID FROM SdTreeNodes WITH (NOLOCK) WHERE TreeNumber=" + treeID.ToString() + " AND VenueID=" + venueID.ToString() + " AND ParentNode=-1";
                }
                else
                {
                    sql = string.Concat(new string[]
					{
						"SELECT TOP 1 TreeNodeID FROM SdTreeNodes WITH (NOLOCK) WHERE TreeNumber=",
						treeID.ToString(),
						" AND VenueID=",
						venueID.ToString(),
						" AND ProductID IS NULL AND ProductTypeID=",
						pModel.ProductTypeID.ToString()
					});
                }
            }
            try
            {
                bool flag5 = doDispose;
                if (flag5)
                {
                    DB = DatabaseHandler.GetDatabaseHandler("");
                }
                DB.CreateCommand(sql, pDBTran);
                object obj = await DB.ExecuteScalar();
                // A missing row (null or DBNull) leaves ParentNode at -1, skips the insert and
                // returns the model with Saved still false.
                bool flag6 = DBNull.Value == obj || obj == null;
                if (flag6)
                {
                    pModel.ParentNode = -1;
                }
                else
                {
                    pModel.ParentNode = (int)obj;
                    // The new id is passed as both the node id and its sequence value.
                    pModel = await SdlTreeNode.Append(pModel, treeID, newID, newID, DB, pDBTran);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including one from Append, is rewrapped with the tree, venue and
                // name.
                throw new Exception("Error appending to the TreeView(" + treeID.ToString() + ") VenueID(" + venueID.ToString() + ") Name(" + name + ")", ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }
            return pModel;
        }
        /// <summary>
        /// Inserts one SdTreeNodes row from the model, first overwriting TreeNodeID and Seq with
        /// the given values. DB must already be open; this method neither creates nor disposes it.
        /// </summary>
        public static async Task<SdlTreeNodeModel> Append(SdlTreeNodeModel pModel, int treeID, int newNodeID, int newNodeSeq, IDatabase DB, DbTransaction pDBTran)
        {
            pModel.Saved = false;
            pModel.TreeNodeID = newNodeID;
            pModel.Seq = newNodeSeq;
            string _TreeNumber = treeID.ToString();
            string _TreeNodeID = pModel.TreeNodeID.ToString();
            string _VenueID = pModel.VenueID.ToString();
            string _ParentNode = pModel.ParentNode.ToString();
            string _Sequence = pModel.Seq.ToString();
            string _ProductTypeID = DBUtils.SQLSetIdStr(pModel.ProductTypeID);
            string _ProductID = DBUtils.SQLSetIdStr(pModel.ProductID);
            string _Package_RateNameID = DBUtils.SQLSetIdStr(pModel.PackageRateNameID);
            string _ImageIndex = pModel.ImageIndex.ToString();
            string _AppsNotAllowed = pModel.AppsNotAllowed.ToString();

            // Name and Description are formatted through Tables.SQLString for their column, not
            // raw ToString like the numeric fields.
            string _Name = await Tables.SQLString("SdTreeNodes", "Name", pModel.Name,false);
            string _Description = await Tables.SQLString("SdTreeNodes", "Description", pModel.Description, true);

            string sql = "INSERT INTO SdTreeNodes (TreeNumber,TreeNodeID,VenueID,ParentNode,Sequence,ProductTypeID,ProductID,Package_RateNameID,ImageIndex,AppsNotAllowed,Name,Description) VALUES (" + _TreeNumber + "," + _TreeNodeID + "," + _VenueID + "," + _ParentNode + "," + _Sequence + "," + _ProductTypeID + "," + _ProductID + "," + _Package_RateNameID + "," + _ImageIndex + "," + _AppsNotAllowed + "," + _Name + "," + _Description + ")";

            try
            {
                DB.CreateCommand(sql, pDBTran);
                // Saved becomes true only when exactly one row is affected.
                pModel.Saved = await DB.ExecuteNonQuery() == 1;
            }
            catch (Exception arg)
            {
                throw new Exception("Error saving TreeView(" + treeID.ToString() + ") NodeID(" + newNodeID.ToString() + ")", arg);
            }
            return pModel;
        }
    }
}
