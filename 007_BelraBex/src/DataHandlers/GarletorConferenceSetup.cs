/*
 * Reads and writes conference setups, the menu items they can point to, and the display order of
 * setup types, using SQL built as text and run through a database handler that each method opens
 * and disposes itself. The single-record loaders and savers share a pattern: an ID of -1 means a
 * new record that takes its ID from a named sequence, and a Saved flag reports whether a row was
 * found or written. LoadAllConferenceSetups merges the setups already attached to a booking with
 * every other active setup. Most methods wrap failures in a new Exception that carries the
 * original as its inner exception; GetConfSetupTypes puts it in the message text instead.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace BelraBex
{
	public class SdhConferenceSetup
	{
		public static async Task<SdhConferenceSetupModel> Load(int pConfSetupID)
		{
			SdhConferenceSetupModel conference = new SdhConferenceSetupModel();
			// A non-positive ID skips the query, so the caller gets a default model with Saved
			// left false, the same result as an ID that matches no row.
			if (pConfSetupID <= 0) return conference;

			try
			{
				string SQL = "SELECT TOP 1 ConferenceSetupID,ConferenceSetupTypeID,QTY,StartTime,Description,IsActive FROM GarletorConferenceSetups WITH (NOLOCK) WHERE ConferenceSetupID=" + pConfSetupID.ToString();
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					using (var SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
							conference.ConferenceSetupID = await DB.SQLGetId(SQLdta, 0);
              conference.ConferenceSetupTypeID = await DB.SQLGetId(SQLdta, 1);
              conference.QTY = await DB.SQLGetId(SQLdta, 2);
              conference.StartTime = await DB.SQLGetString(SQLdta, 3);
              conference.Description = await DB.SQLGetString(SQLdta, 4);
              conference.IsActive = SQLdta.GetBoolean(5);
              // Saved is set only here, so callers can tell a loaded record from an empty model.
              conference.Saved = true;
            }
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load ConferenceSetup", ex);
			}
			return conference;
		}

		/// <summary>
		/// The result lists the setups attached to this conference and product first, marked
		/// Selected, and then every other active setup, marked unselected with -1 links. For
		/// example, if setups 3 and 5 are attached and 3, 5 and 7 are active, the list is 3
		/// (selected), 5 (selected), 7 (unselected).
		/// </summary>
		public static async Task<List<ConferenceSetupData>> LoadAllConferenceSetups(int pConferenceID, int pProductID, int pReservationID)
		{
			var data = new List<ConferenceSetupData>();
			// Holds the IDs from the first query so the second query does not add them again. Two
			// attached rows with the same ID both stay in the list, because the first query does
			// no such check.
			var foundIDs = new List<int>();

			try
			{
				// A row counts as attached when its ReservationID matches the given reservation or
				// is NULL. The subquery drops setups whose master record is inactive.
				string SQL = "SELECT S.ConferenceSetupID,S.QTY,S.StartTime,S.Description,S.ConferenceSetupTypeID,S.CateringMenuItemID,S.RunningOrderMenuItemID,S.RunningOrderConferenceSetupID" +
					" FROM SxConferenceSetup AS S WITH (NOLOCK)" +
					" WHERE S.Conf_ReservationID=" + pConferenceID.ToString() + " AND S.ProductID=" + pProductID.ToString() + " AND (S.ReservationID=" + pReservationID.ToString() + " OR S.ReservationID IS NULL)" +
					" AND S.ConferenceSetupID IN (SELECT C.ConferenceSetupID FROM GarletorConferenceSetups AS C WITH (NOLOCK) WHERE C.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					using (var SQLdta = await DB.ExecuteReader())
					{
						if (SQLdta != null && SQLdta.HasRows)
						{
							while (await SQLdta.ReadAsync())
							{
								var item = new ConferenceSetupData();

								item.ID = await DB.SQLGetId(SQLdta, 0);
								item.Selected = true;
								item.QTY = await DB.SQLGetId(SQLdta, 1);
								item.StartTime = await DB.SQLGetString(SQLdta, 2);
								item.Description = await DB.SQLGetString(SQLdta, 3);
								item.TypeID = await DB.SQLGetId(SQLdta, 4);
								// Columns 5 to 7 are read as strings, with "-1" used as the
								// default, and then converted. This gives -1 for no link, which
								// matches the "< None >" entry from LoadConferenceMenuItems. A
								// value that is not numeric makes Convert.ToInt32 throw, and the
								// catch below wraps that exception.
								string s = await DB.SQLGetString(SQLdta, 5, "-1");
								item.CateringMenuItemID = Convert.ToInt32(s);
								s = await DB.SQLGetString(SQLdta, 6, "-1");
								item.RunningOrderMenuItemID = Convert.ToInt32(s);
								s = await DB.SQLGetString(SQLdta, 7, "-1");
								item.RunningOrderConferenceSetupID = Convert.ToInt32(s);

								foundIDs.Add(item.ID);
								data.Add(item);
							}
						}
					}
				}

				// The second query runs on its own handler after the first has been disposed, and
				// it reads every active setup again.
				SQL = "SELECT ConferenceSetupID,QTY,StartTime,Description,ConferenceSetupTypeID" +
					" FROM GarletorConferenceSetups WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					using (var SQLdta = await DB.ExecuteReader())
					{
						if (SQLdta != null && SQLdta.HasRows)
						{
							while (await SQLdta.ReadAsync())
							{
								int ID = await DB.SQLGetId(SQLdta, 0);
								// A setup added here has not been attached yet, so its links are
								// set to -1 rather than read from the row.
								if (!foundIDs.Contains(ID))
								{
									data.Add(new ConferenceSetupData
									{
										ID = ID,
										Selected = false,
										QTY = await DB.SQLGetId(SQLdta, 1),
										StartTime = await DB.SQLGetString(SQLdta, 2),
										Description = await DB.SQLGetString(SQLdta, 3),
										TypeID = await DB.SQLGetId(SQLdta, 4),
										CateringMenuItemID = -1,
										RunningOrderMenuItemID = -1,
										RunningOrderConferenceSetupID = -1
									});
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load Conference Setup Info", ex);
			}

			return data;
		}

		public static async Task<List<ComboStruct>> LoadConferenceMenuItems()
		{
			var conferenceMenuItems = new List<ComboStruct>();

			try
			{
				// The "< None >" entry with ID -1 is added before the query runs, so it stays
				// first and is present even when no active menu items exist.
				conferenceMenuItems.Add(new ComboStruct { ID = -1, Text = "< None >" });
				string SQL = " SELECT ConferenceMenuItemID,Name" +
					" FROM GarletorConferenceMenuItems WITH (NOLOCK)" +
					" WHERE IsActive=" + DatabaseHandler.SQLBoolean(true);
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					using (var SQLdta = await DB.ExecuteReader())
					{
						if (SQLdta != null && SQLdta.HasRows)
						{
							while (await SQLdta.ReadAsync())
							{
								var item = new ComboStruct();

								item.ID = await DB.SQLGetId(SQLdta, 0);

								item.Text = await DB.SQLGetString(SQLdta, 1);

								conferenceMenuItems.Add(item);
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				throw new Exception("Could not load Conference Menu Items Info", ex);
			}

			return conferenceMenuItems;
		}

		public static async Task<SdhConferenceMenuItemModel> LoadMenuItem(int pConfMenuItemID)
		{
			SdhConferenceMenuItemModel conference = new SdhConferenceMenuItemModel();
			// This works like Load: a non-positive ID or a missing row returns a model whose Saved
			// is false.
			if (pConfMenuItemID <= 0) return conference;

			try
			{
				string SQL = "SELECT TOP 1 ConferenceMenuItemID,Name,IsActive FROM GarletorConferenceMenuItems WITH (NOLOCK) WHERE ConferenceMenuItemID=" + pConfMenuItemID.ToString();
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					using (var SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
							conference.ConferenceMenuItemID = await DB.SQLGetId(SQLdta, 0);
							conference.Name = await DB.SQLGetString(SQLdta, 1);
							conference.IsActive = SQLdta.GetBoolean(2);
							conference.Saved = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load ConferenceMenuItem", ex);
			}
			return conference;
		}

		public static async Task<SdhConferenceMenuItemModel> SaveMenuItem(SdhConferenceMenuItemModel pModel)
		{
			// Saved is cleared first, so it ends up true only when the statement below reports at
			// least one affected row.
			pModel.Saved = false;
			string SQL;
			// An ID of -1 selects an insert. The new ID is written into the model before the
			// insert runs, so it stays on the model even if the insert fails, and saving the same
			// model again takes the update path.
			if (pModel.ConferenceMenuItemID == -1)
			{
				pModel.ConferenceMenuItemID = await SdlSequence.GetNextValue("GarletorConferenceMenuItems");
				SQL = "INSERT INTO GarletorConferenceMenuItems (ConferenceMenuItemID,Name,IsActive)" +
					" VALUES (" + DBUtils.SQLSetIdStr(pModel.ConferenceMenuItemID) + "," + DBUtils.SQLString(pModel.Name, true) + "," + DatabaseHandler.SQLBoolean(pModel.IsActive) + ")";
			}
			else
				SQL = "UPDATE GarletorConferenceMenuItems SET" +
					" ConferenceMenuItemID=" + DBUtils.SQLSetIdStr(pModel.ConferenceMenuItemID) + ",Name=" + DBUtils.SQLString(pModel.Name, false) + "," +
					"IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) +
					" WHERE ConferenceMenuItemID=" + DBUtils.SQLSetIdStr(pModel.ConferenceMenuItemID);
			using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
			{
				// Only running the statement is inside the try. A failure in the sequence call or
				// while building the SQL reaches the caller unwrapped.
				try
				{
					DB.CreateCommand(SQL);
					pModel.Saved = (await DB.ExecuteNonQuery() > 0);
				}
				catch (Exception ex)
				{
					throw new Exception("Could not save ConferenceMenuItemID=" + pModel.ConferenceMenuItemID, ex);
				}
			}
			return pModel;
		}

		public static async Task<SdhConferenceSetupModel> Save(SdhConferenceSetupModel pModel, int pActiveUserID)
		{
			pModel.Saved = false;
			try
			{
				bool insert = false;
				string SQL;
				// This uses the same -1 rule as SaveMenuItem. The new ID comes from the sequence
				// before any SQL is built.
				if (pModel.ConferenceSetupID == -1)
				{
					insert = true;
					pModel.ConferenceSetupID = await SdlSequence.GetNextValue("GarletorConferenceSetups");
				}
				if (insert)
				{
          var SQLConferenceSetupID = DBUtils.SQLSetIdStr(pModel.ConferenceSetupID);
          var SQLConferenceSetupTypeID = DBUtils.SQLSetIdStr(pModel.ConferenceSetupTypeID);
          var SQLConfTypeQTY = DBUtils.SQLSetIdStr(pModel.QTY);
          // Tables.SQLString receives the table and column name along with the value, so each text
          // value is formatted for its own column.
          var SQLStatTime = await Tables.SQLString("GarletorConferenceSetups", "StartTime", pModel.StartTime, true);
          var SQLDesc = await Tables.SQLString("GarletorConferenceSetups", "Description", pModel.Description, false);
					SQL = "INSERT INTO GarletorConferenceSetups (ConferenceSetupID,ConferenceSetupTypeID,QTY,StartTime,Description,IsActive)" +
						" VALUES (" + SQLConferenceSetupID + "," + SQLConferenceSetupTypeID + "," + SQLConfTypeQTY + "," + SQLStatTime + "," +
						SQLDesc + "," + DatabaseHandler.SQLBoolean(pModel.IsActive) + ")";
				}
				else
				{
          var SQLConferenceSetupID = DBUtils.SQLSetIdStr(pModel.ConferenceSetupID);
          var SQLConferenceSetupTypeID = DBUtils.SQLSetIdStr(pModel.ConferenceSetupTypeID);
          var SQLConfTypeQTY = DBUtils.SQLSetIdStr(pModel.QTY);
          var SQLStatTime = await Tables.SQLString("GarletorConferenceSetups", "StartTime", pModel.StartTime, true);
          var SQLDesc = await Tables.SQLString("GarletorConferenceSetups", "Description", pModel.Description, false);
          SQL = "UPDATE GarletorConferenceSetups SET" +
						" ConferenceSetupID=" + SQLConferenceSetupID + ",ConferenceSetupTypeID=" + SQLConferenceSetupTypeID + ",QTY=" + SQLConfTypeQTY + "," + 
            "StartTime=" + SQLStatTime + ",Description=" + SQLDesc + "," + 
            "IsActive=" + DatabaseHandler.SQLBoolean(pModel.IsActive) + 
						" WHERE ConferenceSetupID=" + DBUtils.SQLSetIdStr(pModel.ConferenceSetupID);
				}

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					// An update that matches no row does not throw; it leaves Saved false.
					pModel.Saved = (await DB.ExecuteNonQuery() > 0);
				}

				//Activity Log
				await SdlActivityLog.AddActivity("User set up new conference: #" + pModel.ConferenceSetupID, ActivityCategory.Conference, -1, pActiveUserID);
			}
			catch (Exception ex)
			{
				// A failure after an insert ID was assigned reports that new ID in the message.
				throw new Exception("Could not save ConferenceSetupID=" + pModel.ConferenceSetupID, ex);
			}
			return pModel;
		}
    
    /// <summary>
    /// With pOrderByDisplaySeq set, all types are returned, including inactive ones, sorted by
    /// DisplaySequence. Otherwise only active types are returned, sorted by Name. The table name is
    /// looked up through GarletorCache.GetSharedTableName.
    /// </summary>
    public static async Task<List<ConfSetupType>> GetConfSetupTypes(bool pOrderByDisplaySeq = false)
    {
      var result = new List<ConfSetupType>();
      try {
        string SQL = "SELECT Name,ConferenceSetupTypeID,IsActive,DisplaySequence FROM " + GarletorCache.GetSharedTableName("GarletorConferenceSetupTypes");
        if (pOrderByDisplaySeq)
        {
          SQL = SQL + " WITH (NOLOCK) ORDER BY DisplaySequence";
        } else { 
          SQL = SQL + " WITH (NOLOCK) WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " ORDER BY Name";
        }
        using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
        {
          DB.CreateCommand(SQL);
          using (var SQLdta = await DB.ExecuteReader())
          {
            if (SQLdta != null && SQLdta.HasRows)
            {
              while (await SQLdta.ReadAsync())
              {
                var item = new ConfSetupType();

                item.Name = await DB.SQLGetString(SQLdta, 0);
                item.ConfSetupTypeID = await DB.SQLGetId(SQLdta, 1);
                item.IsActive = await DB.SQLGetBoolean(SQLdta, 2);
                item.DisplaySequence = await DB.SQLGetId(SQLdta, 3);

                result.Add(item);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // The original exception is joined into the message text and is not passed as the inner
        // exception.
        throw new Exception("Error getting Conference Setup Types: " + ex);
      }

      return result;
    }

    /// <summary>
    /// All updates run in one transaction, so either every type gets its new sequence or, on
    /// failure, none does. The method returns true or throws. An empty list commits an empty
    /// transaction and returns true.
    /// </summary>
    public static async Task<bool> SetConfSetupTypeDispSequence(List<ConferenceDisplaySequence> pConferenceDisplaySequence)
    {
      IDatabase DB = DatabaseHandler.GetDatabaseHandler();
      System.Data.Common.DbTransaction dbTran = await DB.BeginTransaction();
      try
      {
        for (var i = 0; i < pConferenceDisplaySequence.Count; i++)
        {
          string SQL = "UPDATE GarletorConferenceSetupTypes SET DisplaySequence=" + pConferenceDisplaySequence[i].Sequence.ToString() 
            + " WHERE ConferenceSetupTypeID=" + pConferenceDisplaySequence[i].ConferenceSetupType.TypeID.ToString();
          // Each command is tied to dbTran. Without it the update would run outside the
          // transaction and a rollback would not undo it.
          DB.CreateCommand(SQL, dbTran);
          await DB.ExecuteNonQuery();
        }
        dbTran.Commit();
      }
      catch (Exception ex)
      {
        // Rollback is tried only while the transaction still has a connection.
        if (dbTran?.Connection != null) dbTran.Rollback();
        throw new Exception("Error setting Conference Setup Type Display Sequence", ex);
      }
      finally
      {
        // The transaction is disposed before the handler it came from, on both success and
        // failure.
        dbTran?.Dispose();
        DB?.Dispose();
      }
      return true;
    }

  }
}
