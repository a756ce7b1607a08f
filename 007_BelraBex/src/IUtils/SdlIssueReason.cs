/*
 * Reads and writes issue reasons in the SdlIssueReasons table through DatabaseHandler. LoadAll
 * returns the texts of active reasons in ReasonID order. SaveNewReason adds a reason under an ID
 * taken from SdlSequence. Both methods wrap any database error in a new Exception whose inner
 * exception is the original one.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BelraBex
{
	public class SdlIssueReason
	{
		public static async Task<List<String>> LoadAll()
		{
			List<String> reasons = new List<String>();
			try
			{
				var query = "SELECT Reason FROM SdlIssueReasons WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY ReasonID";
				using (var DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(query);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							reasons.Add(await (DB.SQLGetString(SQLdta, 0)));
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception("Could not load all the IssueReasons",e);
			}
			

			return reasons;
		}

		public static async Task<SdlIssueReasonModel> SaveNewReason(SdlIssueReasonModel pModel)
		{
			pModel.Saved = false;
			String Query;
			// The existence check matches on the reason text, so a text already in the table takes
			// the UPDATE branch and no sequence value is drawn.
			if (await DBUtils.Exists("SdlIssueReasons", "WHERE Reason=" + DBUtils.SQLString(pModel.Reason, false)))
			{
				Query = "UPDATE SdlIssueReasons ";
			}
			else
			{
				int id = await SdlSequence.GetNextValue("SdlIssueReasons");
				Query = "INSERT INTO SdlIssueReasons (ReasonID,Reason,IsActive) VALUES (" + DBUtils.SQLSetIdStr(id) + "," + DBUtils.SQLString(pModel.Reason, false) + "," + DatabaseHandler.SQLBoolean(true) + ")";
			}

			IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
			try
			{
				DB.CreateCommand(Query, null);
				await DB.ExecuteNonQuery();
				// Saved stays false if ExecuteNonQuery throws, and the handler is disposed in
				// finally in either case.
				pModel.Saved = true;
			}
			catch (Exception e)
			{
				throw new Exception("Could not save Issue Reason",e);
			}
			finally
			{
				DB?.Dispose();
			}
			return pModel;
		}
	}
}
