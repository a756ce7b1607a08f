/*
 * Builds the text of point-of-sale order slips for a tab and pairs each slip with a printer name.
 * GetPOSOrderSlips turns the tab's unsent rows into PosProcessStruct entries and passes them to
 * getProcessSlip twice: first for each category's first printer, then for its second printer as a
 * copy. It may also add one combined slip for the terminal's combined printer. getProcessSlip
 * groups categories by printer and lays out each slip with PrintModifiers, PrintRecipeExclusions,
 * WordWrap and SummariseText, then puts a header in front that starts with AddBlankText. Several
 * steps block on async loads through .Result, and the remaining helpers format text for a slip 40
 * characters wide.
 */
using Wrapper;
using Infrastructure.Common.Enums;
//using Infrastructure.Common.Interfaces.Data;
using Infrastructure.Common.Models;
//using Infrastructure.Common.Repository;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using Newtonsoft.Json;
using PrintingService.SlipPrinters;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    public class ProcessSlip
    {
        #region Fields
        
        /// <summary>
        /// Dash line that marks a separator row. Item rows carry this text as their separator
        /// marker, and a trailing run of dashes is trimmed off each finished slip.
        /// </summary>
        public const string mSeparatorText = "--------------------";
        
/// <summary>
/// Category divider text. SummariseText removes underscore dividers of this form before it merges
/// duplicate lines.
/// </summary>
public const string mCategorySeperatorStr = "__________________";
        /// <summary>
        /// One line of the combined slip: item text, summed quantity, and the item's modifier rows
        /// joined with "\n" (empty when the item has none).
        /// </summary>
        private struct PrintValues
        {
            public string Text;
            
public int Quantity;
            public string Modifiers;
        }
        /// <summary>
        /// Static instance created once when the type is first used, and shared by every caller of
        /// the class.
        /// </summary>
        public static FormattedPrinting mFormatedPrintingService = new FormattedPrinting();

        #endregion
        #region Public Methods

        /// <summary>
        /// Returns the first-printer slips first, then the second-printer copies, then the combined
        /// slip if there is one. pCombinedPrinterNotFound becomes true only when the combined slip
        /// has lines but no installed printer matches the combined printer's name. Any exception is
        /// logged, and the slips built up to that point are still returned.
        /// </summary>
        public static List<SlipConstructorData> GetPOSOrderSlips(POSPrintDetails pPrintDetails, List<string> pInstalledPrinters, out bool pPrintError, out bool pCombinedPrinterNotFound)
        {
            // Out parameters must be assigned on every path, so both start false before anything
            // can throw.
            pPrintError = (pCombinedPrinterNotFound = false);
            List<SlipConstructorData> list = new List<SlipConstructorData>();
            try
            {
                // Blocks the calling thread until the cover count loads. A count of zero or less
                // leaves the Covers line off every slip.
                int result = SdhPosTab.GetPOSCovers(pPrintDetails.PosTabId).Result;
                string value = SdlUser.GetUserFirstLastName(pPrintDetails.UserId);
                string text = "";
                // Replaces the stored table name with the looked-up one before any slip header
                // reads it. Both passes below and the combined slip share this value through
                // pPrintDetails.
                pPrintDetails.TableName = SdhPosTab.GetPOSTableName(pPrintDetails.TableName);
                // Built once here and reused by both printer passes, so each pass sees the same
                // set of rows.
                List<PosProcessStruct> posProcessStruct = ProcessSlip.getPosProcessStruct(pPrintDetails);
                // First pass: originals for each category's first printer.
                List<SlipConstructorData> result2 = ProcessSlip.getProcessSlip(pPrintDetails, posProcessStruct, result, true, pInstalledPrinters).Result;
                list.AddRange(result2);
                // Second pass: the same rows routed to each category's second printer, marked as
                // copies.
                result2 = ProcessSlip.getProcessSlip(pPrintDetails, posProcessStruct, result, false, pInstalledPrinters).Result;
                list.AddRange(result2);
                // The combined slip is skipped for voids, and when the combined printer is empty
                // or set to the spaced "< None >" value.
                if (!pPrintDetails.IsVoid && pPrintDetails.CombinedPrinter != "< None >" && !string.IsNullOrEmpty(pPrintDetails.CombinedPrinter))
                {
                    text = "\n";
                    // flag records whether an installed printer matched the combined printer.
                    // flag2 latches after the first printable row, so every later row is taken
                    // even if it was already processed.
                    bool flag = false;
                    bool flag2 = false;
                    // list3 collects finished lines in print order. list4 holds the current group
                    // since the last separator, so duplicates are merged only inside one group.
                    List<Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues> list3 = new List<Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues>();
                    List<Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues> list4 = new List<Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues>();
                    for (int i = 0; i < pPrintDetails.TransactionListViewDetails.Count; i++)
                    {
                        PosTransactionListViewDetails posTransactionListViewDetails = pPrintDetails.TransactionListViewDetails[i];
                        if (!posTransactionListViewDetails.IsProcessed || flag2)
                        {
                            // Rows starting with "*" are modifier rows and are collected by the
                            // item above them, not printed alone. MayPrintTransaction is awaited
                            // synchronously, and it lets through rows whose category allows
                            // combined printing.
                            if (!posTransactionListViewDetails.Text.StartsWith("*") && ProcessSlip.MayPrintTransaction(posTransactionListViewDetails.TransactionId, pPrintDetails.PosTerminal).Result)
                            {
                                flag2 = true;
                                if (posTransactionListViewDetails.Text == "--------------------")
                                {
                                    // A separator flushes the current group and then adds the dash
                                    // line, so no merge ever crosses a separator.
                                    list3.AddRange(list4);
                                    list3.Add(new Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues
                                    {
                                        Text = "--------------------",
                                        Quantity = 0,
                                        Modifiers = ""
                                    });
                                    list4 = new List<Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues>();
                                }
                                else
                                {
                                    string text2 = "";
                                    // Gathers the run of "*" rows that directly follow this item
                                    // as its modifier text, one per line. The run stops at the
                                    // first row without "*".
                                    for (int j = i + 1; j < pPrintDetails.TransactionListViewDetails.Count; j++)
                                    {
                                        PosTransactionListViewDetails posTransactionListViewDetails2 = pPrintDetails.TransactionListViewDetails[j];
                                        if (!posTransactionListViewDetails2.Text.StartsWith("*"))
                                        {
                                            break;
                                        }
                                        // A modifier of 40 or more characters is cut to its first
                                        // 38. The shortened row is written back into
                                        // pPrintDetails, so later readers of the list see the cut
                                        // text too.
                                        if (posTransactionListViewDetails2.Text.Length >= 40)
                                        {
                                            posTransactionListViewDetails2.Text = posTransactionListViewDetails2.Text.Remove(38);
                                            pPrintDetails.TransactionListViewDetails[j] = posTransactionListViewDetails2;
                                        }
                                        text2 += posTransactionListViewDetails2.Text;
                                        text2 += "\n";
                                    }
                                    // Only items without modifiers are merged. For example, 2 X
                                    // Chips followed later in the same group by 1 X Chips becomes
                                    // a single 3 X Chips entry.
                                    if (string.IsNullOrEmpty(text2))
                                    {
                                        int num = list4.FindIndex((Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues a) => a.Text == posTransactionListViewDetails.Text && a.Modifiers == text2);
                                        if (num >= 0 && posTransactionListViewDetails.SubItemsCount > 1)
                                        {
                                            list4[num] = new Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues
                                            {
                                                Text = posTransactionListViewDetails.Text,
                                                Quantity = posTransactionListViewDetails.Quantity + list4[num].Quantity,
                                                Modifiers = text2
                                            };
                                            continue;
                                        }
                                    }
                                    // Only rows whose SubItemsCount exceeds 1 reach the combined
                                    // slip, whether they are added here or merged above.
                                    if (posTransactionListViewDetails.SubItemsCount > 1)
                                    {
                                        list4.Add(new Point_Of_Sale.Printing.Formatted.ProcessSlip.PrintValues
                                        {
                                            Text = posTransactionListViewDetails.Text,
                                            Quantity = posTransactionListViewDetails.Quantity,
                                            Modifiers = text2
                                        });
                                    }
                                }
                            }
                        }
                    }
                    // Flushes the last group, which has no separator after it.
                    list3.AddRange(list4);
                    if (list3.Count > 0)
                    {
                        for (int k = 0; k < list3.Count; k++)
                        {
                            // Formats each line as quantity, " X ", text, then the modifier lines.
                            // For example, quantity 3, "Burger" and modifiers "*No onion\n" give
                            // "\n3 X Burger\n*No onion\n". Separator lines print without a
                            // quantity.
                            text += string.Concat(new string[]
                            {
                                "\n",
                                (!(list3[k].Text == "--------------------")) ? (list3[k].Quantity.ToString() + " X ") : "",
                                list3[k].Text,
                                string.IsNullOrEmpty(list3[k].Modifiers) ? "" : ("\n" + list3[k].Modifiers)
                            });
                        }
                        for (int l = 0; l < pInstalledPrinters.Count; l++)
                        {
                            // Unlike the per-category slips, the combined printer must equal an
                            // installed printer's name exactly, ignoring case. The first match is
                            // used.
                            if (!(pInstalledPrinters[l].ToUpper() != pPrintDetails.CombinedPrinter.ToUpper()))
                            {
                                flag = true;
                                // Puts the header in front: four blank lines, the current date,
                                // covers when positive, table name and operator. The item lines
                                // follow.
                                text = ProcessSlip.AddBlankText() + Methods.GetCurrentDate().ToString() + ((result > 0) ? ("\nCovers : " + result.ToString()) : "") + pPrintDetails.TableName + "\nOperator : " + value + text;
                                list.Add(new SlipConstructorData(pInstalledPrinters[l], text, SlipTypes.OrderItems));
                                break;
                            }
                        }
                        if (!flag)
                        {
                            pCombinedPrinterNotFound = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The combined-printer flag keeps whatever value it had reached when the exception
                // was thrown.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.POS_Utils_RetrieveError, "", ex, false, LordaliaLogCategory.LordaliaLog);
            }
            return list;
        }
        /// <summary>
        /// Picks the rows to print. A void takes every row. Otherwise the first unprocessed row and
        /// every row after it are taken, because flag latches once set.
        /// </summary>
        private static List<PosProcessStruct> getPosProcessStruct(POSPrintDetails pPrintDetails)
        {
            List<PosProcessStruct> list = new List<PosProcessStruct>();
            PosProcessStruct item = default(PosProcessStruct);
            bool flag = false;
            foreach (PosTransactionListViewDetails current in pPrintDetails.TransactionListViewDetails)
            {
                if (pPrintDetails.IsVoid || !current.IsProcessed || flag)
                {
                    flag = true;
                    item = default(PosProcessStruct);
                    // Rows with ID -2 have no stored transaction, such as separators. They keep
                    // their display text as Comments and get CategoryID -1, which no printer
                    // category normally uses.
                    if (current.TransactionId == -2)
                    {
                        item.Comments = current.Text;
                        item.TransactionID = current.TransactionId;
                        item.CategoryID = -1;
                        item.Qty = current.Quantity;
                        list.Add(item);
                    }
                    else
                    {
                        // Copies the matching stored transaction's fields. A row with no match in
                        // Trans is left out of the result.
                        foreach (SdhTransactionModel current2 in pPrintDetails.Trans)
                        {
                            if (current2.TransactionID == current.TransactionId)
                            {
                                item.Comments = current2.Comments;
                                item.ProcessMessage = current2.ProcessMessage;
                                item.TransactionID = current2.TransactionID;
                                item.CategoryID = current2.CategoryID;
                                // The cast drops any fractional part of the stored quantity.
                                item.Qty = (int)current2.Quantity;
                                item.POSComments = new List<string>();
                                if (!string.IsNullOrEmpty(current2.POSComment))
                                {
                                    // A multi-line POS comment becomes one entry per line, so each
                                    // line can be truncated on its own later.
                                    string[] array = current2.POSComment.Split(new char[]
                                    {
                                        '\n'
                                    });
                                    item.POSComments.AddRange(array.ToList<string>());
                                }
                                list.Add(item);
                                break;
                            }
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Builds one slip per distinct printer for the chosen printer slot. pIsPrinter1 selects
        /// Printer or Printer2 on each category entry. A printer gets a slip only when at least one
        /// row belongs to one of its categories and prints.
        /// </summary>
        private static async Task<List<SlipConstructorData>> getProcessSlip(POSPrintDetails pPrintDetails, List<PosProcessStruct> pTransactions, int pCovers, bool pIsPrinter1, List<string> pInstalledPrinters)
        {
            List<SlipConstructorData> slipsToPrint = new List<SlipConstructorData>();
            List<int> categoriesForPrinter = new List<int>();
            List<string> printers = new List<string>();
            bool hasItems = false;
            string printText = string.Empty;
            int covers = pCovers;
            string printer = string.Empty;
            bool isVoidSlip = pPrintDetails.IsVoid;
            if (pPrintDetails.TableName.Contains("Delivery"))
            {
                pPrintDetails.TableName = pPrintDetails.TableName.Replace("Delivery", "Delivery :").Trim();
            }
            // With local printing and no printer set for any category, each category gets its own
            // placeholder name. Categories therefore never share a group, and each one can print
            // separately.
            if (pPrintDetails.UsingLocalPrinting && pPrintDetails.PosTerminal.CategoryStoragePrinterList.All((CategoryStoragePrinter csp) => (csp.Printer == "<None>" || csp.Printer == "< None >") && (csp.Printer2 == "<None>" || csp.Printer2 == "< None >")))
            {
                for (int i = 0; i < pPrintDetails.PosTerminal.CategoryStoragePrinterList.Count; i++)
                {
                    CategoryStoragePrinter categoryStoragePrinter = pPrintDetails.PosTerminal.CategoryStoragePrinterList[i];
                    categoryStoragePrinter.Printer = string.Format("UsingLocalPrinting_Default{0}", i);
                    // The element is written back by index, which a value-type element needs for
                    // the change to stay in the list.
                    pPrintDetails.PosTerminal.CategoryStoragePrinterList[i] = categoryStoragePrinter;
                }
            }
            // Deferred query over the rows' category IDs; -1 stands for separator rows. It is
            // re-evaluated at each Intersect below.
            IEnumerable<int> first = pTransactions.Select((PosProcessStruct T) => T.CategoryID);
            foreach (CategoryStoragePrinter current in pPrintDetails.PosTerminal.CategoryStoragePrinterList)
            {
                printer = string.Empty;
                if (pIsPrinter1)
                {
                    // Categories whose slot is empty or set to either "None" form are skipped for
                    // this pass.
                    if (string.IsNullOrEmpty(current.Printer) || current.Printer == "<None>" || current.Printer == "< None >")
                    {
                        continue;
                    }
                    printer = current.Printer;
                }
                else
                {
                    if (string.IsNullOrEmpty(current.Printer2) || current.Printer2 == "<None>" || current.Printer2 == "< None >")
                    {
                        continue;
                    }
                    printer = current.Printer2;
                }
                // All categories routed to the same printer name go on one slip.
                categoriesForPrinter = ProcessSlip.getCategoriesForPrinter(printer, pPrintDetails.PosTerminal.CategoryStoragePrinterList, pIsPrinter1);
                // printers stops a printer shared by several categories from getting a second slip
                // in the same pass.
                if (first.Intersect(categoriesForPrinter).Any<int>() && !printers.Contains(printer))
                {
                    hasItems = false;
                    printers.Add(printer);
                    for (int j = 0; j < pTransactions.Count; j++)
                    {
                        PosProcessStruct tran = pTransactions[j];
                        // Separator rows are not printed here. They are added only through the
                        // look-ahead steps below, next to an item line.
                        if (tran.TransactionID != -2 || !(tran.Comments == "--------------------"))
                        {
                            // Rows starting with "*" are normally printed by PrintModifiers under
                            // their parent. On a void slip they print themselves when every
                            // transaction is a modifier, or when their ID is zero or less.
                            if (!tran.Comments.StartsWith("*") || (isVoidSlip && (pPrintDetails.Trans.All((SdhTransactionModel T) => T.Comments.StartsWith("*")) || tran.TransactionID <= 0)))
                            {
                                // For a row of another printer's category, a separator directly
                                // after it is still kept, so group boundaries stay visible on this
                                // slip.
                                if (!categoriesForPrinter.Contains(tran.CategoryID))
                                {
                                    if (j + 1 < pTransactions.Count)
                                    {
                                        tran = pTransactions[j + 1];
                                        if (tran.TransactionID == -2 && tran.Comments == "--------------------")
                                        {
                                            printText += "\n--------------------";
                                        }
                                    }
                                }
                                else
                                {
                                    // Double items print half their quantity, using integer
                                    // division. For example, a quantity of 5 prints as "2 X".
                                    if (await SdhTransaction.IsTransPOSDouble(tran.TransactionID))
                                    {
                                        printText = printText + "\n\n" + (tran.Qty / 2).ToString() + " X " + ProcessSlip.TruncateString(tran.Comments, 34);
                                    }
                                    else
                                    {
                                        printText = printText + "\n\n" + tran.Qty.ToString() + " X " + ProcessSlip.TruncateString(tran.Comments, 34);
                                    }
                                    // Each POS comment line is cut to 37 characters under the item
                                    // line.
                                    if (tran.POSComments != null && tran.POSComments.Count > 0)
                                    {
                                        foreach (string comment in tran.POSComments)
                                        {
                                            printText = printText + "\n" + ProcessSlip.TruncateString(comment, 37);
                                        }
                                    }
                                    // Modifiers go first, nested to any depth, then any recipe
                                    // exclusions, then the wrapped process message.
                                    ProcessSlip.PrintModifiers(pPrintDetails.Trans, ref printText, tran.TransactionID);
                                    ProcessSlip.PrintRecipeExclusions(ref printText, tran.TransactionID, pPrintDetails.Trans);
                                    if (!string.IsNullOrEmpty(tran.ProcessMessage))
                                    {
                                        printText = printText + "\n" + ProcessSlip.WordWrap(tran.ProcessMessage, 26);
                                    }
                                    // Looks past this item's "*" rows. If the first row after them
                                    // is a separator, a dash line is appended.
                                    for (int k = j + 1; k < pTransactions.Count; k++)
                                    {
                                        tran = pTransactions[k];
                                        if (!tran.Comments.StartsWith("*"))
                                        {
                                            if (tran.TransactionID != -2 || !(tran.Comments == "--------------------"))
                                            {
                                                break;
                                            }
                                            printText += "\n--------------------";
                                            break;
                                        }
                                    }
                                    hasItems = true;
                                }
                            }
                        }
                    }
                    // Strips trailing dash characters, so a slip never ends with a separator. The
                    // newline before the dashes stays.
                    printText = printText.TrimEnd(new char[]
                    {
                        "--------------------".ToCharArray()[0]
                    });
                    if (hasItems)
                    {
                        // Merges duplicate single-line items only when the slip has no separators.
                        // This way lines from different groups are never combined.
                        if (!printText.Contains("--------------------"))
                        {
                            printText = ProcessSlip.SummariseText(printText);
                        }
                        for (int l = 0; l < pInstalledPrinters.Count; l++)
                        {
                            // An installed printer matches when its name appears, ignoring case,
                            // inside the category's first-printer name. With local printing, the
                            // first installed printer always matches.
                            if (pPrintDetails.UsingLocalPrinting || current.Printer.ToUpper().Contains(pInstalledPrinters[l].ToUpper()))
                            {
                                // The header has four blank lines, a COPY marker on the second
                                // pass, the date, covers when positive, the table, the operator's
                                // full name from the user cache, and a VOID marker. The item text
                                // follows it.
                                printText = ProcessSlip.AddBlankText() + (pIsPrinter1 ? "" : "** COPY **\n\n") + Methods.GetCurrentDate().ToString() + ((covers > 0) ? ("\nCovers : " + covers.ToString()) : "") + "\n" + pPrintDetails.TableName + "\nOperator : " + GarletorCache.Users.FirstOrDefault((SdlUserModel u) => u.UserID == pPrintDetails.UserId).FullName + (isVoidSlip ? "\n\n-- VOID --" : "") + printText;
                                if (pPrintDetails.ProcessWithMessage)
                                {
                                    printText += ProcessSlip.getProcessMessage(pIsPrinter1, current.Printer, current.Printer2, pPrintDetails.PosProductsPerPrinterList, pPrintDetails.PosTerminal.CategoryStoragePrinterList);
                                }
                                // With local printing, the slip has an empty printer name.
                                // Otherwise it names the matched installed printer.
                                if (pIsPrinter1)
                                {
                                    if (!pPrintDetails.UsingLocalPrinting)
                                    {
                                        slipsToPrint.Add(new SlipConstructorData(pInstalledPrinters[l], printText, SlipTypes.OrderItems));
                                    }
                                    else if (pPrintDetails.UsingLocalPrinting)
                                    {
                                        slipsToPrint.Add(new SlipConstructorData("", printText, SlipTypes.OrderItems));
                                    }
                                    else
                                    {
                                        slipsToPrint.Add(new SlipConstructorData(pInstalledPrinters[l], printText, SlipTypes.OrderItems));
                                    }
                                }
                                else if (!string.IsNullOrEmpty(current.Printer2) && current.Printer2 != "< None >")
                                {
                                    for (int i2 = 0; i2 < pInstalledPrinters.Count; i2++)
                                    {
                                        if (current.Printer2.ToUpper().Contains(pInstalledPrinters[i2].ToUpper()))
                                        {
                                            if (!pPrintDetails.UsingLocalPrinting)
                                            {
                                                slipsToPrint.Add(new SlipConstructorData(pInstalledPrinters[i2], printText, SlipTypes.OrderItems));
                                                break;
                                            }
                                            if (pPrintDetails.UsingLocalPrinting)
                                            {
                                                slipsToPrint.Add(new SlipConstructorData("", printText, SlipTypes.OrderItems));
                                                break;
                                            }
                                            slipsToPrint.Add(new SlipConstructorData(pInstalledPrinters[i2], printText, SlipTypes.OrderItems));
                                            break;
                                        }
                                    }
                                }
                                // The text is cleared for the next printer, and the loop stops
                                // after the first matching installed printer.
                                printText = "";
                                break;
                            }
                        }
                    }
                }
            }
            return slipsToPrint;
        }
        /// <summary>
        /// Appends every transaction whose Modifier_TransactionID equals pTranID, then recurses on
        /// each one, so nested modifiers print depth first under their parent. A null list adds
        /// nothing.
        /// </summary>
        public static void PrintModifiers(List<SdhTransactionModel> tmpTrans, ref string printText, int pTranID)
        {
            if (tmpTrans != null)
            {
                int num = 0;
                checked
                {
                    for (int i = 0; i < tmpTrans.Count; i++)
                    {
                        SdhTransactionModel sdhTransactionModel = tmpTrans[i];
                        if (sdhTransactionModel.Modifier_TransactionID == pTranID)
                        {
                            string text = sdhTransactionModel.Comments.Trim();
                            string value = sdhTransactionModel.Quantity.ToString() + " X ";
                            // The quantity goes right after the first "*", or at the start when
                            // there is none. For example, "*Extra cheese" with quantity text 2
                            // becomes "*2 X Extra cheese".
                            num = 0;
                            if (text.Contains("*"))
                            {
                                num = text.IndexOf("*") + 1;
                            }
                            // The comment is cut to 34 characters before the quantity is inserted,
                            // so the printed line can be longer than 34.
                            if (text.Length > 34)
                            {
                                text = text.Substring(0, 34);
                                printText = printText + "\n" + text.Insert(num, value);
                            }
                            else
                            {
                                printText = printText + "\n" + text.Insert(num, value);
                            }
                            // Each POS comment line is trimmed and cut to 37 characters.
                            if (sdhTransactionModel.POSComment != "")
                            {
                                string[] array = sdhTransactionModel.POSComment.Split(new char[]
                                {
                                    '\n'
                                });
                                foreach (string text2 in array)
                                {
                                    if (text2.Trim().Length > 37)
                                    {
                                        printText = printText + "\n" + text2.Trim().Substring(0, 37);
                                    }
                                    else
                                    {
                                        printText = printText + "\n" + text2.Trim();
                                    }
                                }
                            }
                            // Modifiers of this modifier print directly below it, before its
                            // siblings.
                            ProcessSlip.PrintModifiers(tmpTrans, ref printText, sdhTransactionModel.TransactionID);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends an "Exclude" line for each excluded product of the transaction with this ID.
        /// Each product name comes from the product cache and is cut to 37 characters. Unnamed
        /// products are skipped.
        /// </summary>
        public static void PrintRecipeExclusions(ref string printText, int pTransactionID, List<SdhTransactionModel> pTmpTransactions)
        {
            if (pTmpTransactions != null)
            {
                if (pTmpTransactions.Count > 0)
                {
                    // Zero and negative IDs, such as separator rows, never have exclusions.
                    if (pTransactionID > 0)
                    {
                        using (List<SdhTransactionModel>.Enumerator enumerator = pTmpTransactions.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                SdhTransactionModel current = enumerator.Current;
                                if (current.TransactionID == pTransactionID)
                                {
                                    if (current.RecipeExclusions != null)
                                    {
                                        if (current.RecipeExclusions.Count > 0)
                                        {
                                            using (List<int>.Enumerator enumerator2 = current.RecipeExclusions.GetEnumerator())
                                            {
                                                while (enumerator2.MoveNext())
                                                {
                                                    int prodID = enumerator2.Current;
                                                    string text = GarletorCache.Products.FirstOrDefault((SdhProductModel p) => p.ProductID == prodID).Name;
                                                    if (!string.IsNullOrEmpty(text))
                                                    {
                                                        printText = printText + "\n *** Exclude " + ProcessSlip.TruncateString(text, 37);
                                                    }
                                                }
                                                // The breaks stop the scan at the first transaction
                                                // with this ID, whether or not it has exclusions.
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the comment of the first product-per-printer entry whose printer is used by some
        /// category and whose name appears in the slip's printer for this pass. The comment is
        /// wrapped to 26 and placed after four blank lines. It returns an empty string when no
        /// entry matches.
        /// </summary>
        private static string getProcessMessage(bool pIsPrinter1, string pPrinter, string pPrinter2, List<POSProductsPerPrinter> pPosProductsPerPrinterList, List<CategoryStoragePrinter> pCategoryStoragePrinterList)
        {
            checked
            {
                for (int i = 0; i < pPosProductsPerPrinterList.Count; i++)
                {
                    POSProductsPerPrinter productsPerPrinterDetails = pPosProductsPerPrinterList[i];
                    // A second-printer pass only considers entries that name a second printer.
                    if (pCategoryStoragePrinterList.Count((CategoryStoragePrinter x) => x.Printer == productsPerPrinterDetails.mPrinter) > 0 && (pIsPrinter1 || !string.IsNullOrEmpty(productsPerPrinterDetails.mPrinter2)))
                    {
                        if (pIsPrinter1 && pPrinter.Contains(productsPerPrinterDetails.mPrinter))
                        {
                            return "\n\n\n\n" + ProcessSlip.WordWrap(productsPerPrinterDetails.mComment, 26);
                        }
                        if (!pIsPrinter1 && pPrinter2.Contains(productsPerPrinterDetails.mPrinter2))
                        {
                            return "\n\n\n\n" + ProcessSlip.WordWrap(productsPerPrinterDetails.mComment, 26);
                        }
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Lists the categories whose selected printer slot equals pPrinter exactly, with a
        /// case-sensitive compare. Slots that are empty or set to "None" never match. A category
        /// listed twice appears twice.
        /// </summary>
        private static List<int> getCategoriesForPrinter(string pPrinter, List<CategoryStoragePrinter> pCategoryStoragePrinterList, bool pIsPrinter1)
        {
            List<int> list = new List<int>();
            foreach (CategoryStoragePrinter current in pCategoryStoragePrinterList)
            {
                if (pIsPrinter1)
                {
                    if (!string.IsNullOrEmpty(current.Printer) && !(current.Printer == "<None>") && !(current.Printer == "< None >") && string.Equals(pPrinter, current.Printer))
                    {
                        list.Add(current.CategoryID);
                    }
                }
                else if (!string.IsNullOrEmpty(current.Printer2) && !(current.Printer2 == "<None>") && !(current.Printer2 == "< None >") && string.Equals(pPrinter, current.Printer2))
                {
                    list.Add(current.CategoryID);
                }
            }
            return list;
        }
        /// <summary>
        /// Replaces line breaks with spaces and trims. Null or empty input comes back unchanged.
        /// </summary>
        public static string CleanString(string pString)
        {
            if (string.IsNullOrEmpty(pString))
            {
                return pString;
            }
            // "\r\n" is replaced first, so a Windows line break becomes one space rather than two.
            return pString.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Trim();
        }
        /// <summary>
        /// Four newlines that pad the top of every slip header.
        /// </summary>
        public static string AddBlankText()
        {
            string text = "";
            checked
            {
                for (int i = 0; i < 4; i++)
                {
                    text += "\n";
                }
                return text;
            }
        }
        /// <summary>
        /// Rows with an ID of zero or less, and transactions that cannot be loaded, are always
        /// allowed. Otherwise the CombinedPrint flag of the terminal's entry for the transaction's
        /// category decides.
        /// </summary>
        public static async Task<bool> MayPrintTransaction(int pTransactionID, SdhTerminalModel pTerminal)
        {
            bool flag;
            if (pTransactionID <= 0)
            {
                flag = true;
            }
            else
            {
                SdhTransactionModel tran = await SdhTransaction.Load(pTransactionID, null, null);
                flag = (tran == null || pTerminal.CategoryStoragePrinterList.FirstOrDefault((CategoryStoragePrinter a) => a.CategoryID == tran.CategoryID).CombinedPrint);
            }
            return flag;
        }
        /// <summary>
        /// Trims, then keeps at most pMaxLength characters. For example, "  Burger  " with 3 gives
        /// "Bur". Null or empty input is returned unchanged.
        /// </summary>
        public static string TruncateString(string pStr, int pMaxLength)
        {
            string result;
            if (string.IsNullOrEmpty(pStr))
            {
                result = pStr;
            }
            else
            {
                pStr = pStr.Trim();
                result = pStr.Substring(0, checked(Math.Min(pStr.Length, pMaxLength)));
            }
            return result;
        }
        /// <summary>
        /// Greedy word wrap. A word moves to a new line when the current line, trailing space
        /// included, plus the word is longer than the limit. A word longer than the limit is never
        /// split.
        /// </summary>
        public static string WordWrap(string pStr, int pMaxCharLength = 40)
        {
            if (string.IsNullOrEmpty(pStr))
            {
                return string.Empty;
            }
            checked
            {
                // Short input is returned as is, without trimming.
                if (pStr.Length <= pMaxCharLength)
                {
                    return pStr;
                }

                int num = 0;
                List<string> list = new List<string>();
                list.Add(string.Empty);

                // Each input line is wrapped separately, and every input line starts a new output
                // line, so existing breaks are kept.
                if (pStr.Contains('\n'))
                {
                    string[] array = pStr.Split(new char[]
                    {
                        '\n'
                    });
                    for (int i = 0; i < array.Length; i++)
                    {
                        foreach (string text in array[i].Split(new char[]
                        {
                            ' '
                        }))
                        {
                            // For example, with a limit of 10, "aaaa bbbb cccc" builds "aaaa bbbb
                            // " (9 + 1 ≤ 10 fits), then moves "cccc" to a new line because 10 + 4
                            // > 10.
                            if (list[num].Length + text.Length > pMaxCharLength)
                            {
                                list.Add(string.Empty);
                                num++;
                            }
                            list[num] = list[num] + text + " ";
                        }
                        list.Add(string.Empty);
                        num++;
                    }
                }
                else
                {
                    string[] array2 = pStr.Split(new char[]
                    {
                        ' '
                    });
                    foreach (string text2 in array2)
                    {
                        if (list[num].Length + text2.Length > pMaxCharLength)
                        {
                            num++;
                            list.Add(string.Empty);
                        }
                        list[num] = list[num] + text2 + " ";
                    }
                }
                // Trim removes only the outer whitespace. Inner lines keep their trailing space,
                // and an empty first or last line disappears.
                return string.Join("\n", list.Select((string x) => x.ToString()).ToArray<string>()).Trim();
            }
        }
        /// <summary>
        /// Merges repeated single-line items by adding their quantities. Items followed by comment
        /// or modifier lines are kept as they are. The text is returned unchanged for the one
        /// hard-coded venue ID, and also when parsing fails.
        /// </summary>
        public static string SummariseText(string pText)
        {
            if (GarletorCache.ActiveVenue.VenueID != 17169)
            {
                try
                {
                    checked
                    {
                        bool flag = false;
                        int num = 0;
                        int num2 = 0;
                        string text = "";
                        string text2 = "";
                        List<string> list = new List<string>();
                        // Drops category dividers, then splits items on blank lines. "\n\n2 X
                        // Chips\n\n1 X Chips" gives "", "2 X Chips" and "1 X Chips".
                        string[] array = pText.Replace("\n__________________", "").Replace("\n\n", "|").Split(new char[]
                        {
                            '|'
                        });
                        foreach (string item in array) 
                        {
                            string text4 = item;
                            if (!string.IsNullOrEmpty(text4))
                            {
                                // A chunk that still has a newline carries comments or modifiers,
                                // so it is never merged.
                                if (text4.Contains("\n"))
                                {
                                    list.Add(text4);
                                }
                                else
                                {
                                    flag = false;
                                    text = text4.Trim();
                                    // The item name is everything after the first " X ", and names
                                    // must match exactly to merge.
                                    string value = text.Substring(text.IndexOf(" X ") + 3);
                                    for (int i = 0; i < list.Count; i++)
                                    {
                                        text2 = list[i].Replace("\n\n", "").Trim();
                                        if (!text2.Contains("\n"))
                                        {
                                            string text5 = text2.Substring(text2.IndexOf(" X ") + 3);
                                            if (text5 == value)
                                            {
                                                flag = true;
                                                // Adds the two leading quantities. In the example
                                                // above, 1 + 2 stores "3 X Chips" in place of the
                                                // earlier entry.
                                                num = Convert.ToInt32(text.Substring(0, text.IndexOf(" X ")));
                                                num2 = num;
                                                num = Convert.ToInt32(text2.Substring(0, text2.IndexOf(" X ")));
                                                num2 += num;
                                                list[i] = num2.ToString() + " X " + text5;
                                            }
                                        }
                                    }
                                    if (!flag)
                                    {
                                        list.Add(text4);
                                    }
                                }
                            }
                        }
                        // Rebuilds the text with a blank line before each item, giving "\n\n3 X
                        // Chips" for the example.
                        string text6 = "";
                        foreach (string current in list)
                        {
                            text6 = text6 + "\n\n" + current;
                        }
                        pText = text6;
                    }
                }
                catch (Exception ex)
                {
                    // pText is only reassigned after a full pass, so on an exception the original
                    // text is returned.
                    CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Generic, "", ex, false, LordaliaLogCategory.LordaliaLog);
                }
            }
            return pText;
        }
        /// <summary>
        /// Centers within 40 columns.
        /// </summary>
        public static string CenterText(string pText, bool pNewLine = false)
        {
            return ProcessSlip.centerText(pText, pNewLine, 40);
        }
        private static string centerText(string pText, bool pNewLine, int pCharWidth = 40)
        {
            string result;
            if (string.IsNullOrEmpty(pText))
            {
                result = "";
            }
            else
            {
                // A label whose last " : " has nothing after it, such as "Table : ", yields an
                // empty string, so empty fields vanish from the slip.
                int num = pText.LastIndexOf(" : ");
                if (num > 0 && string.IsNullOrEmpty(pText.Substring(num + 3)))
                {
                    result = "";
                }
                else
                {
                    checked
                    {
                        // Pads each side by half of the free space, rounded down. For example,
                        // "Total" (5 characters) gets 17 spaces on each side, giving 39. Text of
                        // 40 characters or more is left unpadded.
                        int num2 = pCharWidth - pText.Length;
                        if (num2 > 0)
                        {
                            int num3 = checked(num2 / 2);
                            pText = pText.PadLeft(pText.Length + num3);
                            pText = pText.PadRight(pText.Length + num3);
                        }
                        if (!pNewLine)
                        {
                            result = pText;
                        }
                        else
                        {
                            result = "\n" + pText;
                        }
                    }
                }
            }
            return result;
        }
        public static string WrapText(string pStr, int pCharLength = 40)
        {
            string result;
            if (string.IsNullOrEmpty(pStr))
            {
                result = string.Empty;
            }
            else
            {
                // Inserts Environment.NewLine after every run of pCharLength characters, breaking
                // inside words. Because "." skips "\n", counting restarts after an existing line
                // break. For example, with 4, "abcdefghij" becomes "abcd", "efgh" and "ij" on
                // separate lines.
                Regex regex = new Regex("(.{" + pCharLength.ToString() + "})");
                result = regex.Replace(pStr, "$1" + System.Environment.NewLine);
            }
            return result;
        }
        /// <summary>
        /// Lays out a heading with its value pushed to the right edge of a 40-column line. Later
        /// lines of the wrapped value are indented by the heading's width.
        /// </summary>
        public static string GetWrappedText(string pHeading, string pValue)
        {
            checked
            {
                // Width left for the value after the heading and a 6-space gap. For example, the
                // heading "Table" leaves 29.
                int num = 40 - pHeading.Length - 6;
                int length = (pValue.Length >= num) ? 6 : (num - pValue.Length);
                string text = "";
                string[] array = ProcessSlip.WordWrap(pValue, num).Split(new char[]
                {
                    '\n'
                });
                for (int i = 0; i < array.Length; i++)
                {
                    if (i == 0)
                    {
                        text = text + "\n" + pHeading;
                    }
                    else
                    {
                        text = text + "\n" + string.Empty.PadRight(pHeading.Length);
                    }
                    // A line shorter than the width is padded so heading, spaces and value total
                    // 40. For example, "Table" plus 33 spaces plus "12". A line at least as wide
                    // as the width gets only the 6-space gap.
                    text += string.Empty.PadRight((array[i].Trim().Length < num) ? (num - array[i].Trim().Length + 6) : length);
                    text += array[i].Trim();
                }
                return text;
            }
        }
        #endregion
    }
}
