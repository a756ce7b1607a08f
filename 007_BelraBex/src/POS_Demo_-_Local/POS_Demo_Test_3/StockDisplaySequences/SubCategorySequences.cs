/*
 * Loads, replaces and applies per-terminal, per-category display orders for sales sub-categories
 * stored in SdlDisplaySequenceSubCategory. GetDisplaySequence returns rows sorted by DisplayIndex,
 * and OrderBySequence uses the position of each sub-category in that list to sort a sub-category
 * list, putting ones not listed last. SaveDisplaySequences deletes the stored rows for the first
 * item's terminal and category before saving each item, so a saved list replaces the stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;

using Infrastructure.Common.Models;

using DatabaseHandlers;

namespace StockDisplaySequences
{
    public class SubCategorySequences
    {
        /// <summary>
        /// A non-positive terminal or category ID drops that filter: (5, -1) returns every row for
        /// terminal 5, (-1, 2) every row for category 2, and (0, -1) the whole table.
        /// </summary>
        public static async Task<List<SubCategorySequenceModel>> GetDisplaySequence(int pTerminalID, int pCategoryID = -1)
        {
            List<SubCategorySequenceModel> sequences = new List<SubCategorySequenceModel>();

            try
            {
                string SQL = " SELECT DisplaySequenceSubCategoryID," +
                             "TerminalID," +
                             "CategoryID," +
                             "SubCategoryID," +
                             "DisplayIndex" +
                             " FROM SdlDisplaySequenceSubCategory WITH (NOLOCK)";

                if (pTerminalID > 0)
                {
                    SQL += " WHERE TerminalID=@TerminalID";

                    if (pCategoryID > 0)
                    {
                        SQL += " AND CategoryID=@CategoryID";
                    }
                }
                else
                {
                    if (pCategoryID > 0)
                    {
                        SQL += " WHERE CategoryID=@CategoryID";
                    }
                }

                SQL += " ORDER BY DisplayIndex ASC";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);

                    // Both parameters are always added, including ones the built SQL does not
                    // reference.
                    DB.AddParameter("@TerminalID", DbType.Int32, pTerminalID, ParameterDirection.Input);
                    DB.AddParameter("@CategoryID", DbType.Int32, pCategoryID, ParameterDirection.Input);

                    DB.SetCommandTimeout(0);

                    using (var SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int I = 0;

                            sequences.Add(new SubCategorySequenceModel
                            {
                                DisplaySequenceSubCategoryID = await DB.SQLGetId(SQLdta, I),
                                TerminalID = await DB.SQLGetId(SQLdta, ++I),
                                CategoryID = await DB.SQLGetId(SQLdta, ++I),
                                SubCategoryID = await DB.SQLGetId(SQLdta, ++I),
                                DisplayIndex = await DB.SQLGetId(SQLdta, ++I)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a database error, reaches the caller wrapped in this
                // exception, with the cause as InnerException.
                throw new Exception("Could not load Sub-Category Display Sequences", ex);
            }

            return (sequences);
        }

        public static async Task<bool> SaveDisplaySequences(List<SubCategorySequenceModel> pSubCategories)
        {
            try
            {
                // A null or empty list returns false before anything is deleted, so stored
                // sequences are left as they were.
                if ((pSubCategories == null) || (pSubCategories.Count <= 0))
                {
                    return (false);
                }

                // Terminal and category come from the first item only; items with a different
                // terminal or category are still saved, but their old rows are not deleted first.
                int TerminalID = pSubCategories[0].TerminalID;
                int CategoryID = pSubCategories[0].CategoryID;

                await DeleteDisplaySequences(TerminalID, CategoryID);

                foreach (SubCategorySequenceModel srtSubCategory in pSubCategories)
                {
                    await SubCategorySequence.Save(srtSubCategory);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save Sub-Category Display Sequences", ex);
            }

            return (true);
        }

        public static async Task<bool> DeleteDisplaySequences(int pTerminalID, int pCategoryID = -1)
        {
            // The terminal filter always applies, but a non-positive category deletes every row
            // for the terminal, across all categories.
            string SQL = " DELETE FROM SdlDisplaySequenceSubCategory WITH (ROWLOCK) WHERE TerminalID=@TerminalID" + (pCategoryID > 0 ? " AND CategoryID=@CategoryID" : "");

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQL);

                DB.AddParameter("@TerminalID", DbType.Int32, pTerminalID, ParameterDirection.Input);
                DB.AddParameter("@CategoryID", DbType.Int32, pCategoryID, ParameterDirection.Input);

                // Returns true only when at least one row was deleted, so false can also mean
                // there was nothing to delete.
                return ((await DB.ExecuteNonQuery()) > 0);
            }
        }

        public static async Task<List<SalesSubCategoryModel>> GetSubCategories(int pTerminalID, int pCategoryID)
        {
            // The list depends on the category only; pTerminalID is not passed on.
            return await BelraBex.SalesSubCategory.GetPOSSalesSubCategories(pCategoryID);
        }

        /// <summary>
        /// Sorts by each sub-category's position in the stored sequence; ones not in it get
        /// sequence.Count, so they follow all listed ones and, because OrderBy is stable, keep
        /// their input order. With sequence [7, 3] and input [3, 9, 7], the keys are 1, 2, 0 and
        /// the result is [7, 3, 9].
        /// </summary>
        public static async Task<List<SalesSubCategoryModel>> OrderBySequence(int pTerminalID, int pCategoryID, List<SalesSubCategoryModel> pSubCategories)
        {
            List<SubCategorySequenceModel> sequence = await GetDisplaySequence(pTerminalID, pCategoryID);

            return (pSubCategories.OrderBy(C => 
                {
                    int subCategoryIndex = sequence.FindIndex(S => S.SubCategoryID == C.SalesSubCategoryID);

                    return (subCategoryIndex == -1 ? sequence.Count : subCategoryIndex);
                }).ToList());
        }
    }
}
