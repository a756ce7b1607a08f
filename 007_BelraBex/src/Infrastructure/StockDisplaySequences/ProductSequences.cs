/*
 * Loads, replaces and applies the display order of products, scoped by terminal, category and
 * subcategory. GetDisplaySequence and GetAllProductSequences read rows from
 * GarletorDisplaySequenceProduct. SaveDisplaySequences clears one scope and writes the given rows
 * through ProductSequence.Save. GetProducts fetches the products to show from BelraBex.SdhProduct.
 * OrderBySequence combines the two: products with a stored row come first, ranked by their
 * position in the loaded sequence, and the rest follow sorted by name.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace StockDisplaySequences
{
    public class ProductSequences
    {
        public static async Task<List<ProductSequenceModel>> GetDisplaySequence(int pTerminalID, int pCategoryID, int pSubCategoryID)
        {
            var sequences = new List<ProductSequenceModel>();
            try
            {
                // The filter is built from the arguments. The category term is added only for a
                // positive category. The subcategory term is joined with AND for a positive
                // subcategory and with OR otherwise. Example: terminal 2, category 5 and
                // subcategory 0 give WHERE TerminalID=@TerminalID AND CategoryID=@CategoryID OR
                // SubCategoryID=@SubCategoryID. The GROUP BY lists every selected column, so
                // identical rows come back once. There is no ORDER BY.
                string sql = " SELECT DisplaySequenceProductID,TerminalID,CategoryID,SubCategoryID,ProductID,DisplayIndex FROM GarletorDisplaySequenceProduct WITH (NOLOCK) WHERE TerminalID=@TerminalID" +
                    (pCategoryID > 0 ? " AND CategoryID=@CategoryID " : "") +
                    (pSubCategoryID > 0 ? " AND" : " OR") +
                    " SubCategoryID=@SubCategoryID GROUP BY CategoryID,DisplayIndex, DisplaySequenceProductID, TerminalID, SubCategoryID, ProductID;";
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@TerminalID", System.Data.DbType.Int32, pTerminalID, System.Data.ParameterDirection.Input);
                    // All three parameters are always added, even when the SQL text does not use
                    // @CategoryID.
                    DB.AddParameter("@CategoryID", System.Data.DbType.Int32, pCategoryID, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@SubCategoryID", System.Data.DbType.Int32, pSubCategoryID, System.Data.ParameterDirection.Input);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            // Ordinals 0 to 5 follow the SELECT column order, because the
                            // initializer evaluates its members in written order.
                            int IndexID = 0;
                            sequences.Add(new ProductSequenceModel()
                            {
                                DisplaySequenceProductID = await DB.SQLGetId(SQLdta, IndexID),
                                TerminalID = await DB.SQLGetId(SQLdta, ++IndexID),
                                CategoryID = await DB.SQLGetId(SQLdta, ++IndexID),
                                SubCategoryID = await DB.SQLGetId(SQLdta, ++IndexID),
                                ProductID = await DB.SQLGetId(SQLdta, ++IndexID),
                                DisplayIndex = await DB.SQLGetId(SQLdta, ++IndexID)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Products Display Sequences", ex);
            }
            return sequences;
        }

        public static async Task<List<ProductSequenceModel>> GetAllProductSequences()
        {
            var sequences = new List<ProductSequenceModel>();
            try
            {
                // Reads every row for all terminals, with no filter or ordering.
                string sql = " SELECT DisplaySequenceProductID,TerminalID,CategoryID,SubCategoryID,ProductID,DisplayIndex FROM GarletorDisplaySequenceProduct WITH (NOLOCK)";
                using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int IndexID = 0;
                            sequences.Add(new ProductSequenceModel()
                            {
                                DisplaySequenceProductID = await DB.SQLGetId(SQLdta, IndexID),
                                TerminalID = await DB.SQLGetId(SQLdta, ++IndexID),
                                CategoryID = await DB.SQLGetId(SQLdta, ++IndexID),
                                SubCategoryID = await DB.SQLGetId(SQLdta, ++IndexID),
                                ProductID = await DB.SQLGetId(SQLdta, ++IndexID),
                                DisplayIndex = await DB.SQLGetId(SQLdta, ++IndexID)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Products Display Sequences", ex);
            }
            return sequences;
        }

        public static async Task<bool> SaveDisplaySequences(List<ProductSequenceModel> pProducts)
        {
            try
            {
                // A null or empty list returns false and deletes nothing.
                if (pProducts == null || pProducts.Count <= 0)
                {
                    return false;
                }

                // The scope to clear is taken from the first row, so all rows are expected to
                // share its terminal, category and subcategory. A row from another scope is saved
                // without that scope's old rows being removed.
                var terminalID = pProducts[0].TerminalID;
                var categoryID = pProducts[0].CategoryID;
                var subCategoryID = pProducts[0].SubCategoryID;

                // The delete's result is not checked. An empty scope returns false there, but
                // saving still proceeds.
                await DeleteDisplaySequences(terminalID, categoryID, subCategoryID);

                foreach (ProductSequenceModel Model in pProducts)
                {
                    await ProductSequence.Save(Model);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save Product Display Sequences", ex);
            }
            return true;
        }

        public static async Task<bool> DeleteDisplaySequences(int pTerminalID, int pCategoryID, int pSubCategoryID)
        {
            // Matches all three IDs exactly, unlike the read query, so a zero category or
            // subcategory matches only rows stored with zero.
            string sql = " DELETE FROM GarletorDisplaySequenceProduct WITH (ROWLOCK) WHERE TerminalID=@TerminalID AND CategoryID=@CategoryID " +
                " AND SubCategoryID=@SubCategoryID";

            using (var DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@TerminalID", System.Data.DbType.Int32, pTerminalID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@CategoryID", System.Data.DbType.Int32, pCategoryID, System.Data.ParameterDirection.Input);
                DB.AddParameter("@SubCategoryID", System.Data.DbType.Int32, pSubCategoryID, System.Data.ParameterDirection.Input);

                return (await DB.ExecuteNonQuery() > 0);
            }
        }

        public static async Task<List<SdhProductModel>> GetProducts(int pTerminalID,int pCategoryID, int pSubCategoryID, bool pIncludeSubCategories = false)
        {
            // This check runs before any lookup, so the product query always runs for one positive
            // terminal.
            if(pTerminalID <= 0)
            {
                throw new InvalidOperationException("pTerminalID must be specified");
            }


            // pIncludeSubCategories is passed through unchanged and defaults to false.
            var products = await BelraBex.SdhProduct.GetPOSSalesProducts(pCategoryID, pSubCategoryID, pIncludeSubCategories, pTerminalID);
            
            return products;
        }


        public static async Task<List<SdhProductModel>> OrderBySequence(int pTerminalID, int pCategoryID, int pSubCategoryID, List<SdhProductModel> pProducts)
        {
            var sequence = await GetDisplaySequence(pTerminalID, pCategoryID, pSubCategoryID);

            var positionedProducts = new List<SdhProductModel>();
            var unpositionedProducts = new List<SdhProductModel>();

            // Products without a matching sequence row are moved to the unpositioned list. A match
            // requires product, category (the product's ProductTypeID), subcategory and terminal
            // to agree. RemoveAt changes the caller's list, and i-- keeps the loop from skipping
            // the element that shifts into the freed slot.
            for(int i = 0; i < pProducts.Count; i++)
            {
                if(sequence.FindIndex(S=>S.ProductID == pProducts[i].ProductID && S.CategoryID == pProducts[i].ProductTypeID && S.SubCategoryID == pProducts[i].SubCategoryID && S.TerminalID == pTerminalID) == -1)
                {
                    unpositionedProducts.Add(pProducts[i]);
                    pProducts.RemoveAt(i);
                    i--;
                }
            }

            // With an empty sequence every product has already been moved to the unpositioned
            // list, so the result is all products sorted by name.
            if(sequence != null && sequence.Count > 0)
            {
                // A product's rank is its row's position in the list returned by
                // GetDisplaySequence, not its DisplayIndex value. Ties are broken by Name.
                // Example: sequence rows for products 11,4 and remaining products 4,11 give keys
                // 1,0 and the order 11,4.
                positionedProducts = pProducts.OrderBy(P => {
                    var index = sequence.FindIndex(S => S.ProductID == P.ProductID && S.CategoryID == P.ProductTypeID && S.SubCategoryID == P.SubCategoryID && S.TerminalID == pTerminalID);
                    if (index == -1)
                    {
                        index = sequence.Count;
                    }
                    return index;
                }).ThenBy(P=>P.Name).ToList();    
            }
            // Unpositioned products always follow the positioned ones and are sorted by name.
            positionedProducts.AddRange(unpositionedProducts.OrderBy(P=>P.Name).ToList());
            return positionedProducts;
        }
    }
}
