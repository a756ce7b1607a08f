/*
 * Expands one cash-up sub-row into its individual transaction lines and returns them as a list of
 * TransCashupItem values. The single static method compares the sub-row's tag description with a
 * series of section names. For every section that matches, it copies each item from the matching
 * DisplayData collection into a new line. Each line gets a tag made of the sub-row description
 * plus the item's transaction ID, a cash-up type chosen from the section and the item's reversal
 * flag, and a colour name. The method keeps no state between calls and does not modify its input.
 */
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class Cashup
    {
        /// <summary>
        /// Builds the detail lines for one sub-row. The sections are tested as separate if
        /// statements, not as an else-if chain, so every block whose condition holds appends its
        /// lines, in code order. A block is selected by exact, case-sensitive string equality
        /// between pSubRowData.Tag.Description and either a fixed section name such as "Sales" or
        /// "Posted Expenses", or an entry of one of the two category-name lists. A description that
        /// matches nothing leaves every block silent and yields an empty list.
        /// </summary>
        public static List<TransCashupItem> PrintCashupTransSubItemData(CashupSubRowPostingData pSubRowData)
        {
            // Accumulator shared by every block below. It starts empty and is returned as it
            // stands, so a caller always gets a list, never null, even when nothing matched. Lines
            // appear in the order the blocks run, and within a block in index order of the source
            // collection. For example, the third item of a matching section becomes the third line
            // that block adds, after all lines of earlier blocks.
            var tmp = new List<TransCashupItem>();

                    // Sales section. The three nested ifs each guard the next: a null item list is
                    // skipped, then an empty one, and only then is the description compared with
                    // "Sales". Because Sales.Item is read before the description test,
                    // DisplayData.Sales itself must be present on every call, whatever the sub-row
                    // describes; only its Item list may be null. The same holds for each
                    // single-list section further down.
                    if (pSubRowData.DisplayData.Sales.Item != null)
                        if (pSubRowData.DisplayData.Sales.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Sales")
                                for (var c = 0; c < pSubRowData.DisplayData.Sales.Item.Count; c++)
                                {
                                    // Second filter, used only in the sales block: besides the
                                    // description being "Sales", the sub-row's own tag type must
                                    // be CashupTranType.Sales. The test does not depend on c, so
                                    // when it fails the loop still visits every item but appends
                                    // nothing. A sub-row described as "Sales" whose tag type is
                                    // Reversals therefore gets no lines from this block. No other
                                    // block checks the incoming tag type.
                                    if (pSubRowData.Tag.pType == CashupTranType.Sales)
                                    {
                                        // Each sales item becomes one line. The "  " prefix makes
                                        // CaptDate always start with two spaces: "X" becomes "
                                        // X", and an empty or null capture date becomes just "  ",
                                        // because string concatenation treats null as empty. The x
                                        // != "" ? x : string.Empty pattern used for the other text
                                        // fields returns the value unchanged, including null. The
                                        // tag joins the sub-row description and the transaction
                                        // ID, so ID 42 gives "Sales - 42". A reversal gets type
                                        // Reversals and colour Red; any other item gets Sales and
                                        // Green.
                                        tmp.Add(new TransCashupItem
                                        {
                                            CaptDate = "  " + (pSubRowData.DisplayData.Sales.Item[c].CaptDate != ""
                                                ? pSubRowData.DisplayData.Sales.Item[c].CaptDate
                                                : string.Empty),
                                            Tag = new TransTagStruct
                                            {
                                                Description = pSubRowData.Tag.Description + " - " +
                                                              pSubRowData.DisplayData.Sales.Item[c].TransactionID,
                                                pType = pSubRowData.DisplayData.Sales.Item[c].IsReversal
                                                    ? CashupTranType.Reversals
                                                    : CashupTranType.Sales,
                                                AccountID = pSubRowData.DisplayData.Sales.Item[c].AccountID
                                            },
                                            EffDate = pSubRowData.DisplayData.Sales.Item[c].EffDate != ""
                                                ? pSubRowData.DisplayData.Sales.Item[c].EffDate
                                                : string.Empty,
                                            BankDate = pSubRowData.DisplayData.Sales.Item[c].BankDate != ""
                                                ? pSubRowData.DisplayData.Sales.Item[c].BankDate
                                                : string.Empty,
                                            ReservationID = pSubRowData.DisplayData.Sales.Item[c].ReservationID != ""
                                                ? pSubRowData.DisplayData.Sales.Item[c].ReservationID
                                                : string.Empty,
                                            Table =
                                                pSubRowData.DisplayData.Sales.Item[c].Table != ""
                                                    ? pSubRowData.DisplayData.Sales.Item[c].Table
                                                    : string.Empty,
                                            Invoice = pSubRowData.DisplayData.Sales.Item[c].Invoice != ""
                                                ? pSubRowData.DisplayData.Sales.Item[c].Invoice
                                                : string.Empty,
                                            ProductName = pSubRowData.DisplayData.Sales.Item[c].ProductName,
                                            DescriptionComments =
                                                pSubRowData.DisplayData.Sales.Item[c].DescriptionComments,
                                            Amount = pSubRowData.DisplayData.Sales.Item[c].Amount,
                                            ForexCurrSymbol = pSubRowData.DisplayData.Sales.Item[c].ForexCurrSymbol,
                                            ForexAmount = pSubRowData.DisplayData.Sales.Item[c].ForexAmount,
                                            Guest = pSubRowData.DisplayData.Sales.Item[c].Guest,
                                            UserName = pSubRowData.DisplayData.Sales.Item[c].UserName,
                                            OriginalUser = pSubRowData.DisplayData.Sales.Item[c].OriginalUser,
                                            ForeColor = pSubRowData.DisplayData.Sales.Item[c].IsReversal
                                                ? "Red"
                                                : "Green"
                                        });
                                    }
                                }

                    // Charged-category section for sales. ChargedCategoryNames is checked for null
                    // and then for emptiness, and either case skips the block. It runs
                    // independently of the "Sales" block above. Which items it copies depends on
                    // the category names in the list, not on a fixed section name.
                    if (pSubRowData.ChargedCategoryNames != null && pSubRowData.ChargedCategoryNames.Count > 0)
                    {
                        // Each listed name is tried in turn, and the inner description test uses
                        // the same s. Only names equal to Tag.Description therefore contribute. If
                        // a name appears twice in the list, its matching items are appended once
                        // for each occurrence, so the result holds two copies of each such line.
                        foreach (var s in pSubRowData.ChargedCategoryNames)
                        {
                            // Sales.Item is read once per listed name, so DisplayData.Sales must
                            // be present whenever the list has entries, even if no name matches.
                            // For the matching name, an item is copied only when its Category
                            // equals that name exactly. The name is compared as it stands, with no
                            // prefix removed, unlike the posted-category block further down. For
                            // example, description "Drinks" with "Drinks" in the list copies only
                            // sales items whose Category is "Drinks".
                            if (pSubRowData.DisplayData.Sales.Item != null)
                                if (pSubRowData.DisplayData.Sales.Item.Count > 0)
                                    if (pSubRowData.Tag.Description == s)
                                        for (var c = 0; c < pSubRowData.DisplayData.Sales.Item.Count; c++)
                                            if (s == pSubRowData.DisplayData.Sales.Item[c].Category)
                                            {
                                                // Uses the same field mapping as the plain sales
                                                // block: a two-space CaptDate prefix, the
                                                // description plus " - " plus the transaction ID,
                                                // Reversals and Red for reversals, and Sales and
                                                // Green otherwise. The tag description is the
                                                // category name itself, so an item with ID 7 under
                                                // "Drinks" is labelled "Drinks - 7". Amount and
                                                // ForexAmount keep their sign. The forex currency
                                                // symbol, guest and user fields are copied
                                                // unchanged.
                                                tmp.Add(new TransCashupItem
                                                {
                                                    CaptDate = "  " + (pSubRowData.DisplayData.Sales.Item[c].CaptDate != ""
                                                        ? pSubRowData.DisplayData.Sales.Item[c].CaptDate
                                                        : string.Empty),
                                                    Tag = new TransTagStruct
                                                    {
                                                        Description = pSubRowData.Tag.Description + " - " +
                                                                      pSubRowData.DisplayData.Sales.Item[c].TransactionID,
                                                        pType = pSubRowData.DisplayData.Sales.Item[c].IsReversal
                                                            ? CashupTranType.Reversals
                                                            : CashupTranType.Sales,
                                                        AccountID = pSubRowData.DisplayData.Sales.Item[c].AccountID
                                                    },
                                                    EffDate = pSubRowData.DisplayData.Sales.Item[c].EffDate != ""
                                                        ? pSubRowData.DisplayData.Sales.Item[c].EffDate
                                                        : string.Empty,
                                                    BankDate = pSubRowData.DisplayData.Sales.Item[c].BankDate != ""
                                                        ? pSubRowData.DisplayData.Sales.Item[c].BankDate
                                                        : string.Empty,
                                                    ReservationID =
                                                        pSubRowData.DisplayData.Sales.Item[c].ReservationID != ""
                                                            ? pSubRowData.DisplayData.Sales.Item[c].ReservationID
                                                            : string.Empty,
                                                    Table =
                                                        pSubRowData.DisplayData.Sales.Item[c].Table != ""
                                                            ? pSubRowData.DisplayData.Sales.Item[c].Table
                                                            : string.Empty,
                                                    Invoice =
                                                        pSubRowData.DisplayData.Sales.Item[c].Invoice != ""
                                                            ? pSubRowData.DisplayData.Sales.Item[c].Invoice
                                                            : string.Empty,
                                                    ProductName = pSubRowData.DisplayData.Sales.Item[c].ProductName,
                                                    DescriptionComments =
                                                        pSubRowData.DisplayData.Sales.Item[c].DescriptionComments,
                                                    Amount = pSubRowData.DisplayData.Sales.Item[c].Amount,
                                                    ForexCurrSymbol =
                                                        pSubRowData.DisplayData.Sales.Item[c].ForexCurrSymbol,
                                                    ForexAmount = pSubRowData.DisplayData.Sales.Item[c].ForexAmount,
                                                    Guest = pSubRowData.DisplayData.Sales.Item[c].Guest,
                                                    UserName = pSubRowData.DisplayData.Sales.Item[c].UserName,
                                                    OriginalUser = pSubRowData.DisplayData.Sales.Item[c].OriginalUser,
                                                    ForeColor = pSubRowData.DisplayData.Sales.Item[c].IsReversal
                                                        ? "Red"
                                                        : "Green"
                                                });
                                            }
                        }
                    }

                    // Expenses section, selected by the exact description "Expenses". The same
                    // three guards apply: a null or empty Expenses.Item list adds nothing, and
                    // DisplayData.Expenses itself is read on every call. Unlike the sales block,
                    // this one does not check the incoming tag type, so every item in the list
                    // becomes a line once the description matches.
                    if (pSubRowData.DisplayData.Expenses.Item != null)
                        if (pSubRowData.DisplayData.Expenses.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Expenses")
                                for (var c = 0; c < pSubRowData.DisplayData.Expenses.Item.Count; c++)
                                {
                                    // Non-reversed expense lines get type Expenses and colour
                                    // Orange. Reversed ones get Reversals and Red, the same type
                                    // rule used everywhere except the plain Posted Sales block and
                                    // Altered Transactions. Amount and ForexAmount are copied
                                    // without negation, so an expense of 25 stays 25. An expense
                                    // with ID 15 under an "Expenses" sub-row is labelled "Expenses
                                    // - 15", and its AccountID is carried into the tag.
                                    tmp.Add(new TransCashupItem
                                    {
                                        CaptDate = "  " + (pSubRowData.DisplayData.Expenses.Item[c].CaptDate != ""
                                            ? pSubRowData.DisplayData.Expenses.Item[c].CaptDate
                                            : string.Empty),
                                        Tag = new TransTagStruct
                                        {
                                            Description = pSubRowData.Tag.Description + " - " +
                                                          pSubRowData.DisplayData.Expenses.Item[c].TransactionID,
                                            pType = pSubRowData.DisplayData.Expenses.Item[c].IsReversal
                                                ? CashupTranType.Reversals
                                                : CashupTranType.Expenses,
                                            AccountID = pSubRowData.DisplayData.Expenses.Item[c].AccountID
                                        },
                                        EffDate = pSubRowData.DisplayData.Expenses.Item[c].EffDate != ""
                                            ? pSubRowData.DisplayData.Expenses.Item[c].EffDate
                                            : string.Empty,
                                        BankDate = pSubRowData.DisplayData.Expenses.Item[c].BankDate != ""
                                            ? pSubRowData.DisplayData.Expenses.Item[c].BankDate
                                            : string.Empty,
                                        ReservationID = pSubRowData.DisplayData.Expenses.Item[c].ReservationID != ""
                                            ? pSubRowData.DisplayData.Expenses.Item[c].ReservationID
                                            : string.Empty,
                                        Table =
                                            pSubRowData.DisplayData.Expenses.Item[c].Table != ""
                                                ? pSubRowData.DisplayData.Expenses.Item[c].Table
                                                : string.Empty,
                                        Invoice = pSubRowData.DisplayData.Expenses.Item[c].Invoice != ""
                                            ? pSubRowData.DisplayData.Expenses.Item[c].Invoice
                                            : string.Empty,
                                        ProductName = pSubRowData.DisplayData.Expenses.Item[c].ProductName,
                                        DescriptionComments =
                                            pSubRowData.DisplayData.Expenses.Item[c].DescriptionComments,
                                        Amount = pSubRowData.DisplayData.Expenses.Item[c].Amount,
                                        ForexAmount = pSubRowData.DisplayData.Expenses.Item[c].ForexAmount,
                                        ForexCurrSymbol = pSubRowData.DisplayData.Expenses.Item[c].ForexCurrSymbol,
                                        Guest = pSubRowData.DisplayData.Expenses.Item[c].Guest,
                                        UserName = pSubRowData.DisplayData.Expenses.Item[c].UserName,
                                        OriginalUser = pSubRowData.DisplayData.Expenses.Item[c].OriginalUser,
                                        ForeColor = pSubRowData.DisplayData.Expenses.Item[c].IsReversal
                                            ? "Red"
                                            : "Orange"
                                    });
                                }

                // Returns section, chosen when the description is exactly "Returns". A null or
                // empty Returns.Item adds nothing, but DisplayData.Returns itself is read on every
                // call, before the description is compared.
                if (pSubRowData.DisplayData.Returns.Item != null)
                    if (pSubRowData.DisplayData.Returns.Item.Count > 0)
                        if (pSubRowData.Tag.Description == "Returns")
                            for (var c = 0; c < pSubRowData.DisplayData.Returns.Item.Count; c++)
                            {
                                // Returned items keep their own type, CashupTranType.Returns,
                                // unless reversed, and this is the only section coloured Purple. A
                                // reversed item switches to Reversals and Red. Amounts pass
                                // through with their original sign, so a return recorded as 30
                                // stays 30 on its line. The tag reads "Returns - " plus the
                                // transaction ID.
                                tmp.Add(new TransCashupItem
                                {
                                    CaptDate = "  " + (pSubRowData.DisplayData.Returns.Item[c].CaptDate != ""
                                        ? pSubRowData.DisplayData.Returns.Item[c].CaptDate
                                        : string.Empty),
                                    Tag = new TransTagStruct
                                    {
                                        Description = pSubRowData.Tag.Description + " - " +
                                                      pSubRowData.DisplayData.Returns.Item[c].TransactionID,
                                        pType = pSubRowData.DisplayData.Returns.Item[c].IsReversal
                                            ? CashupTranType.Reversals
                                            : CashupTranType.Returns,
                                        AccountID = pSubRowData.DisplayData.Returns.Item[c].AccountID
                                    },
                                    EffDate = pSubRowData.DisplayData.Returns.Item[c].EffDate != ""
                                        ? pSubRowData.DisplayData.Returns.Item[c].EffDate
                                        : string.Empty,
                                    BankDate = pSubRowData.DisplayData.Returns.Item[c].BankDate != ""
                                        ? pSubRowData.DisplayData.Returns.Item[c].BankDate
                                        : string.Empty,
                                    ReservationID = pSubRowData.DisplayData.Returns.Item[c].ReservationID != ""
                                        ? pSubRowData.DisplayData.Returns.Item[c].ReservationID
                                        : string.Empty,
                                    Table = pSubRowData.DisplayData.Returns.Item[c].Table != ""
                                        ? pSubRowData.DisplayData.Returns.Item[c].Table
                                        : string.Empty,
                                    Invoice = pSubRowData.DisplayData.Returns.Item[c].Invoice != ""
                                        ? pSubRowData.DisplayData.Returns.Item[c].Invoice
                                        : string.Empty,
                                    ProductName = pSubRowData.DisplayData.Returns.Item[c].ProductName,
                                    DescriptionComments = pSubRowData.DisplayData.Returns.Item[c].DescriptionComments,
                                    Amount = pSubRowData.DisplayData.Returns.Item[c].Amount,
                                    ForexAmount = pSubRowData.DisplayData.Returns.Item[c].ForexAmount,
                                    ForexCurrSymbol = pSubRowData.DisplayData.Returns.Item[c].ForexCurrSymbol,
                                    Guest = pSubRowData.DisplayData.Returns.Item[c].Guest,
                                    UserName = pSubRowData.DisplayData.Returns.Item[c].UserName,
                                    OriginalUser = pSubRowData.DisplayData.Returns.Item[c].OriginalUser,
                                    ForeColor = pSubRowData.DisplayData.Returns.Item[c].IsReversal
                                        ? "Red"
                                        : "Purple"
                                });
                            }

                    // Gratuities section, matched on the exact description "Gratuities". A null or
                    // empty Gratuities.Item adds nothing.
                    if (pSubRowData.DisplayData.Gratuities.Item != null)
                        if (pSubRowData.DisplayData.Gratuities.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Gratuities")
                                for (var c = 0; c < pSubRowData.DisplayData.Gratuities.Item.Count; c++)
                                {
                                    // Gratuity lines have no cash-up type of their own.
                                    // Non-reversed items are tagged CashupTranType.Expenses and
                                    // coloured Orange, the same pair used for expenses, employee
                                    // commissions, posted expenses and posted gratuities. Code
                                    // that groups lines by tag type therefore sees gratuities as
                                    // expenses. Within the tag, the "Gratuities - " prefix of the
                                    // description is what tells them apart. Amounts keep their
                                    // sign.
                                    tmp.Add(new TransCashupItem
                                    {
                                        CaptDate = "  " + (pSubRowData.DisplayData.Gratuities.Item[c].CaptDate != ""
                                            ? pSubRowData.DisplayData.Gratuities.Item[c].CaptDate
                                            : string.Empty),
                                        Tag = new TransTagStruct
                                        {
                                            Description = pSubRowData.Tag.Description + " - " +
                                                          pSubRowData.DisplayData.Gratuities.Item[c].TransactionID,
                                            pType = pSubRowData.DisplayData.Gratuities.Item[c].IsReversal
                                                ? CashupTranType.Reversals
                                                : CashupTranType.Expenses,
                                            AccountID = pSubRowData.DisplayData.Gratuities.Item[c].AccountID
                                        },
                                        EffDate = pSubRowData.DisplayData.Gratuities.Item[c].EffDate != ""
                                            ? pSubRowData.DisplayData.Gratuities.Item[c].EffDate
                                            : string.Empty,
                                        BankDate = pSubRowData.DisplayData.Gratuities.Item[c].BankDate != ""
                                            ? pSubRowData.DisplayData.Gratuities.Item[c].BankDate
                                            : string.Empty,
                                        ReservationID =
                                            pSubRowData.DisplayData.Gratuities.Item[c].ReservationID != ""
                                                ? pSubRowData.DisplayData.Gratuities.Item[c].ReservationID
                                                : string.Empty,
                                        Table = pSubRowData.DisplayData.Gratuities.Item[c].Table != ""
                                            ? pSubRowData.DisplayData.Gratuities.Item[c].Table
                                            : string.Empty,
                                        Invoice = pSubRowData.DisplayData.Gratuities.Item[c].Invoice != ""
                                            ? pSubRowData.DisplayData.Gratuities.Item[c].Invoice
                                            : string.Empty,
                                        ProductName = pSubRowData.DisplayData.Gratuities.Item[c].ProductName,
                                        DescriptionComments =
                                            pSubRowData.DisplayData.Gratuities.Item[c].DescriptionComments,
                                        Amount = pSubRowData.DisplayData.Gratuities.Item[c].Amount,
                                        ForexCurrSymbol = pSubRowData.DisplayData.Gratuities.Item[c].ForexCurrSymbol,
                                        ForexAmount = pSubRowData.DisplayData.Gratuities.Item[c].ForexAmount,
                                        Guest = pSubRowData.DisplayData.Gratuities.Item[c].Guest,
                                        UserName = pSubRowData.DisplayData.Gratuities.Item[c].UserName,
                                        OriginalUser = pSubRowData.DisplayData.Gratuities.Item[c].OriginalUser,
                                        ForeColor = pSubRowData.DisplayData.Gratuities.Item[c].IsReversal
                                            ? "Red"
                                            : "Orange"
                                    });
                                }

                    // Employee commissions section. The match string contains a space, "Employee
                    // Commissions", and the comparison is case-sensitive and exact. A sub-row
                    // described as "Employee commissions" or "EmployeeCommissions" selects nothing
                    // here.
                    if (pSubRowData.DisplayData.EmployeeCommissions.Item != null)
                        if (pSubRowData.DisplayData.EmployeeCommissions.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Employee Commissions")
                                for (var c = 0; c < pSubRowData.DisplayData.EmployeeCommissions.Item.Count; c++)
                                {
                                    // Commission lines are built like gratuity lines: Expenses and
                                    // Orange when not reversed, Reversals and Red when reversed.
                                    // All text fields, amounts, the forex symbol and the user
                                    // fields are copied over unchanged. A commission with
                                    // transaction ID 3 is labelled "Employee Commissions - 3".
                                    tmp.Add(new TransCashupItem
                                    {
                                        CaptDate = "  " + (pSubRowData.DisplayData.EmployeeCommissions.Item[c].CaptDate !=
                                                           ""
                                            ? pSubRowData.DisplayData.EmployeeCommissions.Item[c].CaptDate
                                            : string.Empty),
                                        Tag = new TransTagStruct
                                        {
                                            Description = pSubRowData.Tag.Description + " - " +
                                                          pSubRowData.DisplayData.EmployeeCommissions.Item[c].
                                                              TransactionID,
                                            pType = pSubRowData.DisplayData.EmployeeCommissions.Item[c].IsReversal
                                                ? CashupTranType.Reversals
                                                : CashupTranType.Expenses,
                                            AccountID = pSubRowData.DisplayData.EmployeeCommissions.Item[c].AccountID
                                        },
                                        EffDate = pSubRowData.DisplayData.EmployeeCommissions.Item[c].EffDate != ""
                                            ? pSubRowData.DisplayData.EmployeeCommissions.Item[c].EffDate
                                            : string.Empty,
                                        BankDate = pSubRowData.DisplayData.EmployeeCommissions.Item[c].BankDate != ""
                                            ? pSubRowData.DisplayData.EmployeeCommissions.Item[c].BankDate
                                            : string.Empty,
                                        ReservationID =
                                            pSubRowData.DisplayData.EmployeeCommissions.Item[c].ReservationID != ""
                                                ? pSubRowData.DisplayData.EmployeeCommissions.Item[c].ReservationID
                                                : string.Empty,
                                        Table = pSubRowData.DisplayData.EmployeeCommissions.Item[c].Table != ""
                                            ? pSubRowData.DisplayData.EmployeeCommissions.Item[c].Table
                                            : string.Empty,
                                        Invoice = pSubRowData.DisplayData.EmployeeCommissions.Item[c].Invoice != ""
                                            ? pSubRowData.DisplayData.EmployeeCommissions.Item[c].Invoice
                                            : string.Empty,
                                        ProductName =
                                            pSubRowData.DisplayData.EmployeeCommissions.Item[c].ProductName,
                                        DescriptionComments =
                                            pSubRowData.DisplayData.EmployeeCommissions.Item[c].DescriptionComments,
                                        Amount = pSubRowData.DisplayData.EmployeeCommissions.Item[c].Amount,
                                        ForexCurrSymbol =
                                            pSubRowData.DisplayData.EmployeeCommissions.Item[c].ForexCurrSymbol,
                                        ForexAmount =
                                            pSubRowData.DisplayData.EmployeeCommissions.Item[c].ForexAmount,
                                        Guest = pSubRowData.DisplayData.EmployeeCommissions.Item[c].Guest,
                                        UserName = pSubRowData.DisplayData.EmployeeCommissions.Item[c].UserName,
                                        OriginalUser =
                                            pSubRowData.DisplayData.EmployeeCommissions.Item[c].OriginalUser,
                                        ForeColor = pSubRowData.DisplayData.EmployeeCommissions.Item[c].IsReversal
                                            ? "Red"
                                            : "Orange"
                                    });
                                }

                    // Plain posted-sales section, chosen by the exact description "Posted Sales".
                    // It reads PostedSales.Item with the usual null and empty guards. The
                    // posted-category block further down reads the same list, filtered by category
                    // instead.
                    if (pSubRowData.DisplayData.PostedSales.Item != null)
                        if (pSubRowData.DisplayData.PostedSales.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Posted Sales")
                                for (var c = 0; c < pSubRowData.DisplayData.PostedSales.Item.Count; c++)
                                {
                                    // Posted sales differ from every other section in two ways.
                                    // First, Amount and ForexAmount are negated: an item of 150
                                    // appears as -150, and one of -20 appears as 20. Second, the
                                    // tag type is always Sales, even for a reversal, while the
                                    // colour still follows the reversal flag. A reversed posted
                                    // sale therefore shows in Red but is typed Sales, and anything
                                    // keyed on the tag type treats it as an ordinary sale.
                                    tmp.Add(new TransCashupItem
                                    {
                                        CaptDate = "  " + (pSubRowData.DisplayData.PostedSales.Item[c].CaptDate != ""
                                            ? pSubRowData.DisplayData.PostedSales.Item[c].CaptDate
                                            : string.Empty),
                                        Tag = new TransTagStruct
                                        {
                                            Description = pSubRowData.Tag.Description + " - " +
                                                          pSubRowData.DisplayData.PostedSales.Item[c].TransactionID,
                                            pType = CashupTranType.Sales,
                                            AccountID = pSubRowData.DisplayData.PostedSales.Item[c].AccountID
                                        },
                                        EffDate = pSubRowData.DisplayData.PostedSales.Item[c].EffDate != ""
                                            ? pSubRowData.DisplayData.PostedSales.Item[c].EffDate
                                            : string.Empty,
                                        BankDate = pSubRowData.DisplayData.PostedSales.Item[c].BankDate != ""
                                            ? pSubRowData.DisplayData.PostedSales.Item[c].BankDate
                                            : string.Empty,
                                        ReservationID = pSubRowData.DisplayData.PostedSales.Item[c].ReservationID != ""
                                            ? pSubRowData.DisplayData.PostedSales.Item[c].ReservationID
                                            : string.Empty,
                                        Table =
                                            pSubRowData.DisplayData.PostedSales.Item[c].Table != ""
                                                ? pSubRowData.DisplayData.PostedSales.Item[c].Table
                                                : string.Empty,
                                        Invoice = pSubRowData.DisplayData.PostedSales.Item[c].Invoice != ""
                                            ? pSubRowData.DisplayData.PostedSales.Item[c].Invoice
                                            : string.Empty,
                                        ProductName = pSubRowData.DisplayData.PostedSales.Item[c].ProductName,
                                        DescriptionComments =
                                            pSubRowData.DisplayData.PostedSales.Item[c].DescriptionComments,
                                        Amount = -pSubRowData.DisplayData.PostedSales.Item[c].Amount,
                                        ForexCurrSymbol = pSubRowData.DisplayData.PostedSales.Item[c].ForexCurrSymbol,
                                        ForexAmount = -pSubRowData.DisplayData.PostedSales.Item[c].ForexAmount,
                                        Guest = pSubRowData.DisplayData.PostedSales.Item[c].Guest,
                                        UserName = pSubRowData.DisplayData.PostedSales.Item[c].UserName,
                                        OriginalUser = pSubRowData.DisplayData.PostedSales.Item[c].OriginalUser,
                                        ForeColor = pSubRowData.DisplayData.PostedSales.Item[c].IsReversal
                                            ? "Red"
                                            : "Green"
                                    });
                                }

                    // Posted-category section. ChargedPostedCategoryNames is checked for null and
                    // then for emptiness before use. Each name is expected to carry a
                    // seven-character prefix in front of the category it stands for, which is
                    // stripped below before items are compared.
                    if (pSubRowData.ChargedPostedCategoryNames != null &&
                        pSubRowData.ChargedPostedCategoryNames.Count > 0)
                    {
                        // Each name is tried against the description in turn. As in the sales
                        // category block, a name listed twice appends its matching items twice,
                        // and only names equal to Tag.Description contribute anything.
                        foreach (var s in pSubRowData.ChargedPostedCategoryNames)
                        {
                            // PostedSales.Item is read once per listed name, so
                            // DisplayData.PostedSales must be present whenever this list has
                            // entries, even when the description matches none of them.
                            if (pSubRowData.DisplayData.PostedSales.Item != null)
                                if (pSubRowData.DisplayData.PostedSales.Item.Count > 0)
                                    if (pSubRowData.Tag.Description == s)
                                    {
                                        // Removes the first seven characters to get the category
                                        // that is compared against each item. With the name
                                        // "Posted Food", the seven characters "Posted " are
                                        // removed, leaving "Food", and only posted sales whose
                                        // Category is "Food" are copied. String.Remove throws
                                        // ArgumentOutOfRangeException if the name has fewer than
                                        // seven characters. That can happen only for the name
                                        // equal to the description, because this line runs only
                                        // after that match.
                                        var category = s.Remove(0, 7);
                                        // Walks every posted sale and keeps only those whose
                                        // Category equals the stripped name exactly. The
                                        // comparison is case-sensitive and does not trim spaces,
                                        // so with the stripped name "Food", items with Category
                                        // "food" or " Food" are not copied.
                                        for (var c = 0; c < pSubRowData.DisplayData.PostedSales.Item.Count; c++)
                                            if (category == pSubRowData.DisplayData.PostedSales.Item[c].Category)
                                            {
                                                // Applies the same negation as the plain
                                                // posted-sales block, so an item of 80 appears as
                                                // -80, and the forex amount is flipped too. Unlike
                                                // that block, the tag type here follows the reversal
                                                // flag: Reversals for reversed items and Sales
                                                // otherwise. The description keeps the full listed
                                                // name, not the stripped category, so an item with
                                                // ID 9 is labelled "Posted Food - 9".
                                                tmp.Add(new TransCashupItem
                                                {
                                                    CaptDate = "  " +
                                                               (pSubRowData.DisplayData.PostedSales.Item[c].CaptDate !=
                                                                ""
                                                                   ? pSubRowData.DisplayData.PostedSales.Item[c].
                                                                         CaptDate
                                                                   : string.Empty),
                                                    Tag = new TransTagStruct
                                                    {
                                                        Description = pSubRowData.Tag.Description + " - " +
                                                                      pSubRowData.DisplayData.PostedSales.Item[c].
                                                                          TransactionID,
                                                        pType = pSubRowData.DisplayData.PostedSales.Item[c].IsReversal
                                                            ? CashupTranType.Reversals
                                                            : CashupTranType.Sales,
                                                        AccountID =
                                                            pSubRowData.DisplayData.PostedSales.Item[c].AccountID
                                                    },
                                                    EffDate = pSubRowData.DisplayData.PostedSales.Item[c].EffDate != ""
                                                        ? pSubRowData.DisplayData.PostedSales.Item[c].EffDate
                                                        : string.Empty,
                                                    BankDate = pSubRowData.DisplayData.PostedSales.Item[c].BankDate != ""
                                                        ? pSubRowData.DisplayData.PostedSales.Item[c].BankDate
                                                        : string.Empty,
                                                    ReservationID =
                                                        pSubRowData.DisplayData.PostedSales.Item[c].ReservationID != ""
                                                            ? pSubRowData.DisplayData.PostedSales.Item[c].ReservationID
                                                            : string.Empty,
                                                    Table =
                                                        pSubRowData.DisplayData.PostedSales.Item[c].Table != ""
                                                            ? pSubRowData.DisplayData.PostedSales.Item[c].Table
                                                            : string.Empty,
                                                    Invoice =
                                                        pSubRowData.DisplayData.PostedSales.Item[c].Invoice != ""
                                                            ? pSubRowData.DisplayData.PostedSales.Item[c].Invoice
                                                            : string.Empty,
                                                    ProductName = pSubRowData.DisplayData.PostedSales.Item[c].ProductName,
                                                    DescriptionComments =
                                                        pSubRowData.DisplayData.PostedSales.Item[c].DescriptionComments,
                                                    Amount = -pSubRowData.DisplayData.PostedSales.Item[c].Amount,
                                                    ForexCurrSymbol =
                                                        pSubRowData.DisplayData.PostedSales.Item[c].ForexCurrSymbol,
                                                    ForexAmount = -pSubRowData.DisplayData.PostedSales.Item[c].ForexAmount,
                                                    Guest = pSubRowData.DisplayData.PostedSales.Item[c].Guest,
                                                    UserName = pSubRowData.DisplayData.PostedSales.Item[c].UserName,
                                                    OriginalUser =
                                                        pSubRowData.DisplayData.PostedSales.Item[c].OriginalUser,
                                                    ForeColor = pSubRowData.DisplayData.PostedSales.Item[c].IsReversal
                                                        ? "Red"
                                                        : "Green"
                                                });
                                            }
                                    }
                        }
                    }

                    // Posted expenses section, matched on the exact description "Posted Expenses".
                    // A null or empty PostedExpenses.Item adds nothing.
                    if (pSubRowData.DisplayData.PostedExpenses.Item != null)
                        if (pSubRowData.DisplayData.PostedExpenses.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Posted Expenses")
                                for (var c = 0; c < pSubRowData.DisplayData.PostedExpenses.Item.Count; c++)
                                {
                                    // Posted expense lines keep the sign of their amounts, unlike
                                    // posted sales, so an item of 40 stays 40. They use Expenses
                                    // and Orange, or Reversals and Red for a reversal. An item
                                    // with ID 11 is labelled "Posted Expenses - 11". AccountID and
                                    // the remaining fields are copied from the item unchanged.
                                    tmp.Add(new TransCashupItem
                                    {
                                        CaptDate = "  " + (pSubRowData.DisplayData.PostedExpenses.Item[c].CaptDate != ""
                                            ? pSubRowData.DisplayData.PostedExpenses.Item[c].CaptDate
                                            : string.Empty),
                                        Tag = new TransTagStruct
                                        {
                                            Description = pSubRowData.Tag.Description + " - " +
                                                          pSubRowData.DisplayData.PostedExpenses.Item[c].
                                                              TransactionID,
                                            AccountID = pSubRowData.DisplayData.PostedExpenses.Item[c].AccountID,
                                            pType = pSubRowData.DisplayData.PostedExpenses.Item[c].IsReversal
                                                ? CashupTranType.Reversals
                                                : CashupTranType.Expenses
                                        },
                                        EffDate = pSubRowData.DisplayData.PostedExpenses.Item[c].EffDate != ""
                                            ? pSubRowData.DisplayData.PostedExpenses.Item[c].EffDate
                                            : string.Empty,
                                        BankDate = pSubRowData.DisplayData.PostedExpenses.Item[c].BankDate != ""
                                            ? pSubRowData.DisplayData.PostedExpenses.Item[c].BankDate
                                            : string.Empty,
                                        ReservationID =
                                            pSubRowData.DisplayData.PostedExpenses.Item[c].ReservationID != ""
                                                ? pSubRowData.DisplayData.PostedExpenses.Item[c].ReservationID
                                                : string.Empty,
                                        Table = pSubRowData.DisplayData.PostedExpenses.Item[c].Table != ""
                                            ? pSubRowData.DisplayData.PostedExpenses.Item[c].Table
                                            : string.Empty,
                                        Invoice = pSubRowData.DisplayData.PostedExpenses.Item[c].Invoice != ""
                                            ? pSubRowData.DisplayData.PostedExpenses.Item[c].Invoice
                                            : string.Empty,
                                        ProductName = pSubRowData.DisplayData.PostedExpenses.Item[c].ProductName,
                                        DescriptionComments =
                                            pSubRowData.DisplayData.PostedExpenses.Item[c].DescriptionComments,
                                        Amount = pSubRowData.DisplayData.PostedExpenses.Item[c].Amount,
                                        ForexCurrSymbol = pSubRowData.DisplayData.PostedExpenses.Item[c].ForexCurrSymbol,
                                        ForexAmount = pSubRowData.DisplayData.PostedExpenses.Item[c].ForexAmount,
                                        Guest = pSubRowData.DisplayData.PostedExpenses.Item[c].Guest,
                                        UserName = pSubRowData.DisplayData.PostedExpenses.Item[c].UserName,
                                        OriginalUser = pSubRowData.DisplayData.PostedExpenses.Item[c].OriginalUser,
                                        ForeColor = pSubRowData.DisplayData.PostedExpenses.Item[c].IsReversal
                                            ? "Red"
                                            : "Orange"
                                    });
                                }

                    // Posted payments section, matched on "Posted Payments". It reads the single
                    // PostedPayments list, unlike the "Payment" section below, which chooses among
                    // several payment groups by type ID.
                    if (pSubRowData.DisplayData.PostedPayments.Item != null)
                        if (pSubRowData.DisplayData.PostedPayments.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Posted Payments")
                                for (var c = 0; c < pSubRowData.DisplayData.PostedPayments.Item.Count; c++)
                                {
                                    // Posted payment lines are typed Payments and coloured Blue
                                    // unless reversed, in which case they become Reversals and
                                    // Red. No sign change is applied, so a posted payment of 200
                                    // stays 200. The tag reads "Posted Payments - " plus the
                                    // transaction ID.
                                    tmp.Add(new TransCashupItem
                                    {
                                        CaptDate = "  " + (pSubRowData.DisplayData.PostedPayments.Item[c].CaptDate != ""
                                            ? pSubRowData.DisplayData.PostedPayments.Item[c].CaptDate
                                            : string.Empty),
                                        Tag = new TransTagStruct
                                        {
                                            Description = pSubRowData.Tag.Description + " - " +
                                                          pSubRowData.DisplayData.PostedPayments.Item[c].TransactionID,
                                            pType = pSubRowData.DisplayData.PostedPayments.Item[c].IsReversal
                                                ? CashupTranType.Reversals
                                                : CashupTranType.Payments,
                                            AccountID = pSubRowData.DisplayData.PostedPayments.Item[c].AccountID
                                        },
                                        EffDate = pSubRowData.DisplayData.PostedPayments.Item[c].EffDate != ""
                                            ? pSubRowData.DisplayData.PostedPayments.Item[c].EffDate
                                            : string.Empty,
                                        BankDate = pSubRowData.DisplayData.PostedPayments.Item[c].BankDate != ""
                                            ? pSubRowData.DisplayData.PostedPayments.Item[c].BankDate
                                            : string.Empty,
                                        ReservationID =
                                            pSubRowData.DisplayData.PostedPayments.Item[c].ReservationID != ""
                                                ? pSubRowData.DisplayData.PostedPayments.Item[c].ReservationID
                                                : string.Empty,
                                        Table = pSubRowData.DisplayData.PostedPayments.Item[c].Table != ""
                                            ? pSubRowData.DisplayData.PostedPayments.Item[c].Table
                                            : string.Empty,
                                        Invoice = pSubRowData.DisplayData.PostedPayments.Item[c].Invoice != ""
                                            ? pSubRowData.DisplayData.PostedPayments.Item[c].Invoice
                                            : string.Empty,
                                        ProductName = pSubRowData.DisplayData.PostedPayments.Item[c].ProductName,
                                        DescriptionComments =
                                            pSubRowData.DisplayData.PostedPayments.Item[c].DescriptionComments,
                                        Amount = pSubRowData.DisplayData.PostedPayments.Item[c].Amount,
                                        ForexCurrSymbol = pSubRowData.DisplayData.PostedPayments.Item[c].ForexCurrSymbol,
                                        ForexAmount = pSubRowData.DisplayData.PostedPayments.Item[c].ForexAmount,
                                        Guest = pSubRowData.DisplayData.PostedPayments.Item[c].Guest,
                                        UserName = pSubRowData.DisplayData.PostedPayments.Item[c].UserName,
                                        OriginalUser = pSubRowData.DisplayData.PostedPayments.Item[c].OriginalUser,
                                        ForeColor = pSubRowData.DisplayData.PostedPayments.Item[c].IsReversal
                                            ? "Red"
                                            : "Blue"
                                    });
                                }

                    // Posted gratuities section, matched on "Posted Gratuities". A null or empty
                    // PostedGratuities.Item adds nothing.
                    if (pSubRowData.DisplayData.PostedGratuities.Item != null)
                        if (pSubRowData.DisplayData.PostedGratuities.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Posted Gratuities")
                                for (var c = 0; c < pSubRowData.DisplayData.PostedGratuities.Item.Count; c++)
                                {
                                    // Like plain gratuities, posted gratuities have no type of
                                    // their own. They are tagged Expenses and coloured Orange when
                                    // not reversed, and Reversals and Red when reversed. The
                                    // amount keeps its sign; posted sales are the only lines this
                                    // method negates.
                                    tmp.Add(new TransCashupItem
                                    {
                                        CaptDate = "  " + (pSubRowData.DisplayData.PostedGratuities.Item[c].CaptDate !=
                                                           ""
                                            ? pSubRowData.DisplayData.PostedGratuities.Item[c].CaptDate
                                            : string.Empty),
                                        Tag = new TransTagStruct
                                        {
                                            Description = pSubRowData.Tag.Description + " - " +
                                                          pSubRowData.DisplayData.PostedGratuities.Item[c].
                                                              TransactionID,
                                            pType = pSubRowData.DisplayData.PostedGratuities.Item[c].IsReversal
                                                ? CashupTranType.Reversals
                                                : CashupTranType.Expenses,
                                            AccountID = pSubRowData.DisplayData.PostedGratuities.Item[c].AccountID
                                        },
                                        EffDate = pSubRowData.DisplayData.PostedGratuities.Item[c].EffDate != ""
                                            ? pSubRowData.DisplayData.PostedGratuities.Item[c].EffDate
                                            : string.Empty,
                                        BankDate = pSubRowData.DisplayData.PostedGratuities.Item[c].BankDate != ""
                                            ? pSubRowData.DisplayData.PostedGratuities.Item[c].BankDate
                                            : string.Empty,
                                        ReservationID =
                                            pSubRowData.DisplayData.PostedGratuities.Item[c].ReservationID != ""
                                                ? pSubRowData.DisplayData.PostedGratuities.Item[c].ReservationID
                                                : string.Empty,
                                        Table = pSubRowData.DisplayData.PostedGratuities.Item[c].Table != ""
                                            ? pSubRowData.DisplayData.PostedGratuities.Item[c].Table
                                            : string.Empty,
                                        Invoice = pSubRowData.DisplayData.PostedGratuities.Item[c].Invoice != ""
                                            ? pSubRowData.DisplayData.PostedGratuities.Item[c].Invoice
                                            : string.Empty,
                                        ProductName = pSubRowData.DisplayData.PostedGratuities.Item[c].ProductName,
                                        DescriptionComments =
                                            pSubRowData.DisplayData.PostedGratuities.Item[c].DescriptionComments,
                                        Amount = pSubRowData.DisplayData.PostedGratuities.Item[c].Amount,
                                        ForexCurrSymbol = pSubRowData.DisplayData.PostedGratuities.Item[c].
                                            ForexCurrSymbol,
                                        ForexAmount = pSubRowData.DisplayData.PostedGratuities.Item[c].ForexAmount,
                                        Guest = pSubRowData.DisplayData.PostedGratuities.Item[c].Guest,
                                        UserName = pSubRowData.DisplayData.PostedGratuities.Item[c].UserName,
                                        OriginalUser = pSubRowData.DisplayData.PostedGratuities.Item[c].OriginalUser,
                                        ForeColor = pSubRowData.DisplayData.PostedGratuities.Item[c].IsReversal
                                            ? "Red"
                                            : "Orange"
                                    });
                                }

                    // Payment section. The description "Payment" selects among the
                    // DisplayData.Payments groups, and only groups whose PaymentTypeID equals the
                    // sub-row's Tag.PaymentTypeID contribute. If several groups share that ID,
                    // each group's items are appended in turn, in enumeration order. Payments is
                    // enumerated only after the description matches, so it is read only for
                    // "Payment" sub-rows, and there it must not be null. A group whose item list
                    // is null or empty is skipped.
                    if (pSubRowData.Tag.Description == "Payment")
                        foreach (var pmt in pSubRowData.DisplayData.Payments)
                            if (pmt.PaymentTypeID == pSubRowData.Tag.PaymentTypeID)
                                if (pmt.Data.Item != null)
                                    if (pmt.Data.Item.Count > 0)
                                        for (var c = 0; c < pmt.Data.Item.Count; c++)
                                        {
                                            // Each item in a matching group becomes a Blue line
                                            // typed Payments, or a Red line typed Reversals when
                                            // reversed. The description comes from the sub-row's
                                            // text, not from the group. Lines from every matching
                                            // group are therefore labelled "Payment - " plus the
                                            // transaction ID, for example "Payment - 5", and the
                                            // groups cannot be told apart by their description.
                                            tmp.Add(new TransCashupItem
                                            {
                                                CaptDate = "  " + (pmt.Data.Item[c].CaptDate != ""
                                                    ? pmt.Data.Item[c].CaptDate
                                                    : string.Empty),
                                                Tag = new TransTagStruct
                                                {
                                                    Description = pSubRowData.Tag.Description + " - " +
                                                                  pmt.Data.Item[c].TransactionID,
                                                    pType = pmt.Data.Item[c].IsReversal
                                                        ? CashupTranType.Reversals
                                                        : CashupTranType.Payments,
                                                    AccountID = pmt.Data.Item[c].AccountID
                                                },
                                                EffDate = pmt.Data.Item[c].EffDate != ""
                                                    ? pmt.Data.Item[c].EffDate
                                                    : string.Empty,
                                                BankDate = pmt.Data.Item[c].BankDate != ""
                                                    ? pmt.Data.Item[c].BankDate
                                                    : string.Empty,
                                                ReservationID = pmt.Data.Item[c].ReservationID != ""
                                                    ? pmt.Data.Item[c].ReservationID
                                                    : string.Empty,
                                                Table = pmt.Data.Item[c].Table != ""
                                                    ? pmt.Data.Item[c].Table
                                                    : string.Empty,
                                                Invoice = pmt.Data.Item[c].Invoice != ""
                                                    ? pmt.Data.Item[c].Invoice
                                                    : string.Empty,
                                                ProductName = pmt.Data.Item[c].ProductName,
                                                DescriptionComments = pmt.Data.Item[c].DescriptionComments,
                                                Amount = pmt.Data.Item[c].Amount,
                                                ForexCurrSymbol = pmt.Data.Item[c].ForexCurrSymbol,
                                                ForexAmount = pmt.Data.Item[c].ForexAmount,
                                                Guest = pmt.Data.Item[c].Guest,
                                                UserName = pmt.Data.Item[c].UserName,
                                                OriginalUser = pmt.Data.Item[c].OriginalUser,
                                                ForeColor = pmt.Data.Item[c].IsReversal
                                                    ? "Red"
                                                    : "Blue"
                                            });
                                        }

                // Refund section, built like the payment section but over DisplayData.Refunds. The
                // description must be exactly "Refund", and only refund groups whose PaymentTypeID
                // matches the PaymentTypeID of the sub-row's tag are read. Refunds is enumerated
                // only for such sub-rows. A group with a null or empty item list is skipped, and
                // groups sharing the ID are appended one after another.
                if (pSubRowData.Tag.Description == "Refund")
                    foreach (var rfd in pSubRowData.DisplayData.Refunds)
                        if (rfd.PaymentTypeID == pSubRowData.Tag.PaymentTypeID)
                            if (rfd.Data.Item != null)
                                if (rfd.Data.Item.Count > 0)
                                    for (var c = 0; c < rfd.Data.Item.Count; c++)
                                    {
                                        // Refund lines use the Payments type and the colour Blue,
                                        // not a refund type of their own, and switch to Reversals
                                        // and Red for a reversal. Amounts keep the sign they have
                                        // in the source data, because nothing here negates them.
                                        // The sign of a refund line therefore depends entirely on
                                        // how the item was stored. The label is "Refund - " plus
                                        // the transaction ID.
                                        tmp.Add(new TransCashupItem
                                        {
                                            CaptDate = "  " + (rfd.Data.Item[c].CaptDate != ""
                                                ? rfd.Data.Item[c].CaptDate
                                                : string.Empty),
                                            Tag = new TransTagStruct
                                            {
                                                Description = pSubRowData.Tag.Description + " - " +
                                                              rfd.Data.Item[c].TransactionID,
                                                pType = rfd.Data.Item[c].IsReversal
                                                    ? CashupTranType.Reversals
                                                    : CashupTranType.Payments,
                                                AccountID = rfd.Data.Item[c].AccountID
                                            },
                                            EffDate = rfd.Data.Item[c].EffDate != ""
                                                ? rfd.Data.Item[c].EffDate
                                                : string.Empty,
                                            BankDate = rfd.Data.Item[c].BankDate != ""
                                                ? rfd.Data.Item[c].BankDate
                                                : string.Empty,
                                            ReservationID = rfd.Data.Item[c].ReservationID != ""
                                                ? rfd.Data.Item[c].ReservationID
                                                : string.Empty,
                                            Table = rfd.Data.Item[c].Table != ""
                                                ? rfd.Data.Item[c].Table
                                                : string.Empty,
                                            Invoice = rfd.Data.Item[c].Invoice != ""
                                                ? rfd.Data.Item[c].Invoice
                                                : string.Empty,
                                            ProductName = rfd.Data.Item[c].ProductName,
                                            DescriptionComments = rfd.Data.Item[c].DescriptionComments,
                                            Amount = rfd.Data.Item[c].Amount,
                                            ForexCurrSymbol = rfd.Data.Item[c].ForexCurrSymbol,
                                            ForexAmount = rfd.Data.Item[c].ForexAmount,
                                            Guest = rfd.Data.Item[c].Guest,
                                            UserName = rfd.Data.Item[c].UserName,
                                            OriginalUser = rfd.Data.Item[c].OriginalUser,
                                            ForeColor = rfd.Data.Item[c].IsReversal
                                                ? "Red"
                                                : "Blue"
                                        });
                                    }

                    // Altered transactions section, matched on the exact description "Altered
                    // Transactions by User", with null and empty guards on
                    // AlteredTransactions.Item.
                    if (pSubRowData.DisplayData.AlteredTransactions.Item != null)
                        if (pSubRowData.DisplayData.AlteredTransactions.Item.Count > 0)
                            if (pSubRowData.Tag.Description == "Altered Transactions by User")
                                for (var c = 0; c < pSubRowData.DisplayData.AlteredTransactions.Item.Count; c++)
                                {
                                    // Every altered transaction is shown as a reversal whatever
                                    // its own flag says: the tag type is always Reversals and the
                                    // colour always Red, and IsReversal is not read. Amounts are
                                    // copied with their sign unchanged. An item with ID 60 is
                                    // labelled "Altered Transactions by User - 60", and the
                                    // original-user and user-name fields are carried over as they
                                    // are.
                                    tmp.Add(new TransCashupItem
                                    {
                                        CaptDate = "  " + (pSubRowData.DisplayData.AlteredTransactions.Item[c].CaptDate !=
                                                           ""
                                            ? pSubRowData.DisplayData.AlteredTransactions.Item[c].CaptDate
                                            : string.Empty),
                                        Tag = new TransTagStruct
                                        {
                                            Description = pSubRowData.Tag.Description + " - " +
                                                          pSubRowData.DisplayData.AlteredTransactions.Item[c].
                                                              TransactionID,
                                            AccountID = pSubRowData.DisplayData.AlteredTransactions.Item[c].AccountID,
                                            pType = CashupTranType.Reversals
                                        },
                                        EffDate = pSubRowData.DisplayData.AlteredTransactions.Item[c].EffDate != ""
                                            ? pSubRowData.DisplayData.AlteredTransactions.Item[c].EffDate
                                            : string.Empty,
                                        BankDate = pSubRowData.DisplayData.AlteredTransactions.Item[c].BankDate != ""
                                            ? pSubRowData.DisplayData.AlteredTransactions.Item[c].BankDate
                                            : string.Empty,
                                        ReservationID =
                                            pSubRowData.DisplayData.AlteredTransactions.Item[c].ReservationID != ""
                                                ? pSubRowData.DisplayData.AlteredTransactions.Item[c].ReservationID
                                                : string.Empty,
                                        Table = pSubRowData.DisplayData.AlteredTransactions.Item[c].Table != ""
                                            ? pSubRowData.DisplayData.AlteredTransactions.Item[c].Table
                                            : string.Empty,
                                        Invoice = pSubRowData.DisplayData.AlteredTransactions.Item[c].Invoice != ""
                                            ? pSubRowData.DisplayData.AlteredTransactions.Item[c].Invoice
                                            : string.Empty,
                                        ProductName = pSubRowData.DisplayData.AlteredTransactions.Item[c].ProductName,
                                        DescriptionComments =
                                            pSubRowData.DisplayData.AlteredTransactions.Item[c].DescriptionComments,
                                        Amount = pSubRowData.DisplayData.AlteredTransactions.Item[c].Amount,
                                        ForexCurrSymbol =
                                            pSubRowData.DisplayData.AlteredTransactions.Item[c].ForexCurrSymbol,
                                        ForexAmount =
                                            pSubRowData.DisplayData.AlteredTransactions.Item[c].ForexAmount,
                                        Guest = pSubRowData.DisplayData.AlteredTransactions.Item[c].Guest,
                                        UserName = pSubRowData.DisplayData.AlteredTransactions.Item[c].UserName,
                                        OriginalUser =
                                            pSubRowData.DisplayData.AlteredTransactions.Item[c].OriginalUser,
                                        ForeColor = "Red"
                                    });
                                }

            // The list holds the lines of every block that matched, in block order. An unmatched
            // description, or matching sections whose item lists are null or empty, return an
            // empty list.
            return tmp;
        }


    }
}
