/*
 * Reads, replaces and applies the per-terminal order of sales categories. GetDisplaySequence loads
 * the stored rows sorted by DisplayIndex. SaveDisplaySequences clears a terminal's rows and writes
 * the new list through CategorySequence.Save. OrderBySequence sorts category models by their
 * position in the loaded list. GetCategories builds the candidate categories from the terminal
 * cache and the sales product types, independent of any stored order.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace StockDisplaySequences
{
    public class CategorySequences
    {
        public static async Task<List<CategorySequenceModel>> GetDisplaySequence(int pTerminalID)
        {
            var sequences = new List<CategorySequenceModel>();
            try
            {
                // NOLOCK lets this read proceed without taking shared locks, so it can see rows
                // from a save that has not committed yet.
                string sql = " SELECT DisplaySequenceCategoryID,TerminalID,CategoryID,DisplayIndex FROM GarletorDisplaySequenceCategory WITH (NOLOCK)";
                // A terminal ID of zero or below leaves out the filter, so rows for every terminal
                // are returned. The @TerminalID parameter is still added below.
                if (pTerminalID > 0)
                {
                    sql += " WHERE TerminalID=@TerminalID";
                }
                sql += " ORDER BY DisplayIndex ASC";
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@TerminalID", System.Data.DbType.Int32, pTerminalID, System.Data.ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // SQLGetId reads by column ordinal. The object initializer runs in
                            // written order, so ++IndexID yields ordinals 0 to 3, matching the
                            // SELECT column list. Keep the two in step.
                            int IndexID = 0;
                            sequences.Add(new CategorySequenceModel()
                            {
                                DisplaySequenceCategoryID = await DB.SQLGetId(SQLdta, IndexID),
                                TerminalID = await DB.SQLGetId(SQLdta, ++IndexID),
                                CategoryID = await DB.SQLGetId(SQLdta, ++IndexID),
                                DisplayIndex = await DB.SQLGetId(SQLdta, ++IndexID)
                            } );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Category Display Sequences", ex);
            }
            return sequences;
        }

        public static async Task<bool> SaveDisplaySequences(List<CategorySequenceModel> pCategories)
        {
            try
            {
                // A null or empty list returns false without deleting anything.
                if (pCategories == null || pCategories.Count <= 0)
                {
                    return false;
                }
                // Every row of the first item's terminal is deleted, so the list is expected to
                // hold one terminal. Rows are then written one by one, each Save opening its own
                // handler. The method returns true regardless of the Saved flags those calls set.
                await DeleteDisplaySequences(pCategories[0].TerminalID);

                foreach (CategorySequenceModel Model in pCategories)
                {
                    await CategorySequence.Save(Model);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save Category Display Sequences", ex);
            }
            return true;
        }

        public static async Task<bool> DeleteDisplaySequences(int pTerminalID)
        {
            string sql = " DELETE FROM GarletorDisplaySequenceCategory WITH (ROWLOCK) WHERE TerminalID=@TerminalID";
            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@TerminalID", System.Data.DbType.Int32, pTerminalID, System.Data.ParameterDirection.Input);
                return (await DB.ExecuteNonQuery() > 0);
            }
        }


        public static List<SalesProductTypeModel> GetCategories(int pTerminalID)
        {
            var categories = new List<SalesProductTypeModel>();
            // The terminal is looked up in the in-memory cache. If no terminal matches, or its ID
            // is not positive, an empty list is returned.
            var terminal = BelraBex.GarletorCache.Terminals.FirstOrDefault(T => T.PosTerminalID == pTerminalID);
            var categoryList = BelraBex.SalesProductType.GetSalesProductTypes();
            if (terminal != null && terminal.PosTerminalID > 0)
            {
                // Keeps categories that are active, are not blocked for POS, and have an entry in
                // the terminal's category storage printer list.
                categories = categoryList.Where(C => C.IsActive && !C.BlockPOS && terminal.CategoryStoragePrinterList.Any(P => P.CategoryID == C.SalesProductTypeID)).ToList();
            }
            return categories;
        }

        public static async Task<List<SalesProductTypeModel>> OrderBySequence(int pTerminalID, List<SalesProductTypeModel> pProductTypes)
        {
            var sequence = await GetDisplaySequence(pTerminalID);

            return pProductTypes.OrderBy(PT => 
            {
                // A category's rank is its position in the sequence, which the query sorted by
                // DisplayIndex. Categories not in the sequence get Count and so come last, and
                // because OrderBy is stable they keep their input order. Example: sequence
                // categories 7,3 and input 3,9,7 give keys 1,2,0 and the result 7,3,9.
                var index = sequence.FindIndex(S => S.CategoryID == PT.SalesProductTypeID);
                if (index == -1)
                {
                    index = sequence.Count;
                }
                return index;
            }).ToList();
        }
    }
}
