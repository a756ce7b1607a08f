/*
 * Reads and edits profile classes, their instances, and the rows that link instances to contacts,
 * using shared tables whose names come from SdlCache.GetSharedTableName. Each method opens its own
 * handler from DatabaseHandler and builds each SQL statement with CreateCommand. Each catch block
 * wraps the failure in a new Exception that names the operation. Row IDs are read with SQLGetId
 * and written through DBUtils.SQLSetIdParm, and new IDs come from SdlSequence.GetNextValue before
 * an insert. SaveInstanceValues and Instance_Delete run their statements in one transaction, and
 * GetSelfServiceProfiles folds a joined result into one profile per class with its instances.
 */
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;

namespace BelraBex
{
    /// <summary>
    /// Only static methods and no fields, so no state is shared between calls and they can run in
    /// any order.
    /// </summary>
    public class SdlProfiles
    {
		/// <summary>
		/// Returns classes in ascending ProfileClassID order. A null name becomes an empty string,
		/// a null ID becomes -1 and a null MultipleSelect reads as false.
		/// </summary>
		public static async Task<List<ProfileClass>> LoadClasses()
		{
			List<ProfileClass> classes = new List<ProfileClass>();
			try
			{
				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					string SQLCmd = "SELECT [Name], ProfileClassID, MultipleSelect FROM " + SdlCache.GetSharedTableName("SdlProfileClasses") + " WITH (NOLOCK) ORDER BY ProfileClassID";
					DB.CreateCommand(SQLCmd);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							ProfileClass profileClasses = new ProfileClass
							{
								Name = SQLdta.IsDBNull(0) ? "" : SQLdta.GetString(0),
								ID = SQLdta.IsDBNull(1) ? -1 : await DB.SQLGetId(SQLdta, 1),
								EnableMulti = !SQLdta.IsDBNull(2) && SQLdta.GetBoolean(2)
							};
                            classes.Add(profileClasses);
                        }
					}
				}
			}
			catch(Exception ex)
			{
				// The database error is kept as InnerException, so callers see both this message
				// and the underlying cause.
				throw new Exception("Could not load LoadClasses",ex);
			}

            return classes;
		}
		
		/// <summary>
		/// Lists the instances of one class. There is no ORDER BY, so row order is whatever the
		/// database returns, and null names and IDs map to "" and -1 as in LoadClasses.
		/// </summary>
		public static async Task<List<ProfileInstance>> LoadInstances(Int32 classID)
		{
			List<ProfileInstance> instances = new List<ProfileInstance>();

			try
			{
				// classID is an Int32, so the text spliced into the WHERE clause can only be
				// digits with an optional minus sign.
				string SQLCmd = "SELECT [Name], ProfileInstanceID FROM " + SdlCache.GetSharedTableName("SdlProfileInstances") + " WITH (NOLOCK) WHERE ProfileClassID = " + classID.ToString();

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLCmd);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							ProfileInstance profileInstances = new ProfileInstance
							{
								Name = SQLdta.IsDBNull(0) ? "" : SQLdta.GetString(0),
								ID = SQLdta.IsDBNull(1) ? -1 : await DB.SQLGetId(SQLdta, 1)
							};

							instances.Add(profileInstances);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not LoadInstances", ex);
			}

			return instances;
		}

		/// <summary>
		/// Returns the instance IDs currently linked to one contact, and an unknown contact yields
		/// an empty list rather than an error. Unlike the loaders above, column 0 is read without
		/// an IsDBNull check.
		/// </summary>
		public static async Task<List<int>> LoadInstanceValues(Int32 contactID)
		{
			List<Int32> instanceIDs = new List<int>();

			try
			{
				string SQLCmd = "SELECT ProfileInstanceID FROM " + SdlCache.GetSharedTableName("SxContactProfileInstance") + " WITH (NOLOCK) WHERE ContactID = " + contactID.ToString();

				using (var DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQLCmd);

					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
							instanceIDs.Add(await DB.SQLGetId(SQLdta, 0));
                    }
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not LoadInstanceValues", ex);
			}

			return instanceIDs;
		}
		
		/// <summary>
		/// The name goes through a parameter while the ID is spliced in as text. Returns false when
		/// no row matched, for example when the class has already been deleted.
		/// </summary>
		public static async Task<bool> Class_Rename(int classID, string name)
		{
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLCmd = "UPDATE " + SdlCache.GetSharedTableName("SdlProfileClasses") + " SET [Name] = @Name WHERE ProfileClassID = "+classID.ToString();
                    DB.CreateCommand(SQLCmd);

                    DB.AddParameter("@Name", DbType.String, name);

                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not Class_Rename", ex);
            }
        }

        /// <summary>
        /// Writes the MultipleSelect flag, which LoadClasses reads back as EnableMulti and
        /// GetSelfServiceProfiles as MultipleSelect. Returns true when at least one row was
        /// updated.
        /// </summary>
        public static async Task<bool> Class_ChangeMulti(int classID, bool multi)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLCmd = "UPDATE " + SdlCache.GetSharedTableName("SdlProfileClasses") + " SET MultipleSelect = @MultipleSelect WHERE ProfileClassID = "+classID.ToString();
                    DB.CreateCommand(SQLCmd);

                    DB.AddParameter("@MultipleSelect", DbType.Boolean, multi);

                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not class_ChangeMulti", ex);
            }
        }

        /// <summary>
        /// Same pattern as Class_Rename, applied to the instances table.
        /// </summary>
        public static async Task<bool> Instance_Rename(int instanceID, string name)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLCmd = "UPDATE " + SdlCache.GetSharedTableName("SdlProfileInstances") + " SET [Name] = @Name WHERE ProfileInstanceID = "+instanceID.ToString();
                    DB.CreateCommand(SQLCmd);

                    DB.AddParameter("@Name", DbType.String, name);

                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not instance_Rename", ex);
            }
        }

        /// <summary>
        /// Brings a contact's links in line with newInstances by comparing the two lists. IDs only
        /// in newInstances get a link inserted, IDs only in oldInstances get their link deleted,
        /// and IDs in both are left alone. Example: old {1,2} and new {2,3} inserts 3 and deletes
        /// 1. The result reflects only the last statement run, and is false when both lists hold
        /// the same IDs.
        /// </summary>
        public static async Task<bool> SaveInstanceValues(Int32 pContactID, List<Int32> oldInstances, List<Int32> newInstances)
		{
			bool retval = false;
			IDatabase DB = DatabaseHandler.GetDatabaseHandler();
			// The transaction begins before the try block, so a failure here reaches the caller
			// unwrapped.
			DbTransaction dbTran = await DB.BeginTransaction();
			try
			{
				string SQLCmd;
				Int32 linkId;

				//	add them
				foreach (Int32 instanceID in newInstances)
				{
					// List.Contains is a linear scan, so each pass costs one comparison per pair
					// of old and new entries.
					if (!oldInstances.Contains(instanceID))
					{
						// A link ID of zero or below skips this insert without error, leaving that
						// instance unlinked while the rest of the save still commits.
						linkId = await SdlSequence.GetNextValue("SxContactProfileInstance");
						if (linkId > 0)
						{
							SQLCmd = "INSERT INTO " + SdlCache.GetSharedTableName("SxContactProfileInstance") + " (LinkID, ContactID, ProfileInstanceID)  VALUES (@LinkID,@ContactID,@ProfileInstanceID)";
							// Each command is bound to dbTran, so the inserts and deletes commit
							// or roll back together.
							DB.CreateCommand(SQLCmd, dbTran);
							DB.AddParameter("@LinkID", DbType.Int32, DBUtils.SQLSetIdParm(linkId), ParameterDirection.Input);
							DB.AddParameter("@ContactID", DbType.Int32, DBUtils.SQLSetIdParm(pContactID), ParameterDirection.Input);
							DB.AddParameter("@ProfileInstanceID", DbType.Int32, DBUtils.SQLSetIdParm(instanceID), ParameterDirection.Input);
							retval = (await DB.ExecuteNonQuery() > 0);
						}
					}
				}

				//	remove any removed ones
				foreach (Int32 instanceID in oldInstances)
				{
					if (!newInstances.Contains(instanceID))
					{
						SQLCmd = "DELETE FROM " + SdlCache.GetSharedTableName("SxContactProfileInstance") + " WHERE ContactID = " + pContactID.ToString() + "AND ProfileInstanceID = " + instanceID.ToString();
						DB.CreateCommand(SQLCmd, dbTran);
						retval = (await DB.ExecuteNonQuery() > 0);
					}
				}
				// Commit happens only after both passes, so a failed delete also undoes the
				// inserts made above.
				dbTran.Commit();
			}
			catch (Exception ex)
			{
				// Rollback is tried only while the transaction still reports a connection, because
				// in ADO.NET a completed transaction's Connection is null.
				if (dbTran?.Connection != null)
				{
					dbTran.Rollback();
				}
				throw new Exception("Could not saveInstanceValues", ex);
			}
			finally
			{
				// The transaction is disposed before the handler that owns its connection.
				dbTran?.Dispose();
				DB?.Dispose();
			}

			return retval;
		}

		/// <summary>
		/// Removes an instance and every contact link to it in one transaction. Link rows are
		/// deleted first, so if the instance delete fails, both roll back together. The result
		/// reflects only whether the instance row itself was deleted.
		/// </summary>
		public static async Task<bool> Instance_Delete(int instanceID)
		{
			bool retval = false;

			IDatabase DB = DatabaseHandler.GetDatabaseHandler();
			DbTransaction dbTran = await DB.BeginTransaction();
			try
			{
				string SQLCmd;

				SQLCmd = "DELETE FROM " + SdlCache.GetSharedTableName("SxContactProfileInstance") + " WHERE ProfileInstanceID = " + instanceID.ToString();
				DB.CreateCommand(SQLCmd, dbTran);
				retval = (await DB.ExecuteNonQuery() > 0);

				SQLCmd = "DELETE FROM " + SdlCache.GetSharedTableName("SdlProfileInstances") + " WHERE ProfileInstanceID = " + instanceID.ToString();
				DB.CreateCommand(SQLCmd, dbTran);
				retval = (await DB.ExecuteNonQuery() > 0);

				dbTran.Commit();
			}
			catch(Exception ex)
			{
				if (dbTran?.Connection != null)
				{
					dbTran.Rollback();
				}
				throw new Exception("Could not instance_Delete",ex);
			}
			finally
			{
				dbTran?.Dispose();
				DB?.Dispose();
			}

			return retval;
		}

		/// <summary>
		/// Deletes only the class row. Instances carrying this ProfileClassID, and their contact
		/// links, are not touched here.
		/// </summary>
		public static async Task<bool> Class_Delete(int classID)
		{
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    string SQLCmd = "DELETE FROM " + SdlCache.GetSharedTableName("SdlProfileClasses") + " WHERE ProfileClassID = "+classID.ToString();
                    DB.CreateCommand(SQLCmd);

                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not class_Delete", ex);
            }
        }

        /// <summary>
        /// Takes the next class ID from the sequence and inserts it with the given name.
        /// MultipleSelect is not supplied, so its value is left to the table. A negative sequence
        /// value returns false without opening a handler.
        /// </summary>
        public static async Task<bool> InsertClass(string name)
        {
            try
            {
				Int32 classID = await SdlSequence.GetNextValue("SdlProfileClasses");
                // Zero is accepted here, whereas SaveInstanceValues requires a link ID above zero.
                if (classID >= 0)
                {
                    string SQLCmd = "INSERT INTO " + SdlCache.GetSharedTableName("SdlProfileClasses") + " (ProfileClassID, [Name])  VALUES (@ProfileClassID,@Name)";
					using (var DB = DatabaseHandler.GetDatabaseHandler())
					{
						DB.CreateCommand(SQLCmd);
						DB.AddParameter("@ProfileClassID", DbType.Int32, DBUtils.SQLSetIdParm(classID), ParameterDirection.Input);
						DB.AddParameter("@Name", DbType.String, name, ParameterDirection.Input);

						return await DB.ExecuteNonQuery() > 0;
					}
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not insert Class", ex);
            }

            return false;
        }
		
		/// <summary>
		/// Inserts a new instance under classID and returns false when the sequence value is
		/// negative.
		/// </summary>
		public static async Task<bool> InsertInstance(string name, Int32 classID)
		{
			// The sequence call sits outside the try block, so its failures are not wrapped, and
			// it runs before a handler is opened.
			Int32 instanceID = await SdlSequence.GetNextValue("SdlProfileInstances");
			IDatabase DB = DatabaseHandler.GetDatabaseHandler();
			try
			{
				if (instanceID >= 0)
				{
					string SQLCmd = "INSERT INTO " + SdlCache.GetSharedTableName("SdlProfileInstances") + " (ProfileInstanceID, [Name], ProfileClassID)  VALUES (@ProfileInstanceID,@Name,@ProfileClassID)";
					DB.CreateCommand(SQLCmd);
					DB.AddParameter("@ProfileInstanceID", DbType.Int32, DBUtils.SQLSetIdParm(instanceID), ParameterDirection.Input);
					DB.AddParameter("@Name", DbType.String, name, ParameterDirection.Input);
					DB.AddParameter("@ProfileClassID", DbType.Int32, DBUtils.SQLSetIdParm(classID), ParameterDirection.Input);
					return await DB.ExecuteNonQuery() > 0;
				}
			}
			catch(Exception ex)
			{
                throw new Exception("Could not get insertInstance", ex);
			}
			finally
			{
				// The handler is disposed whether the insert succeeds, throws or is skipped.
				DB?.Dispose();
			}
			return false;
		}

        /// <summary>
        /// Builds one profile per class, each carrying its instances, from a FULL OUTER JOIN. The
        /// join is ordered by class ID so that all rows of one class arrive together. Classes with
        /// no instances are still returned, with an empty Instances list.
        /// </summary>
        public static async Task<List<IProfiles>> GetSelfServiceProfiles()
        {
            List<IProfiles> profiles = new List<IProfiles>();
            StringBuilder SQLCommand = new StringBuilder("SELECT PC.ProfileClassID, PC.Name, PC.MultipleSelect, PFI.ProfileInstanceID, PFI.Name FROM " + SdlCache.GetSharedTableName("SdlProfileClasses") + " PC WITH (NOLOCK) FULL OUTER JOIN " + SdlCache.GetSharedTableName("SdlProfileInstances") + " PFI WITH (NOLOCK) ON PFI.ProfileClassID = PC.ProfileClassID ORDER BY PC.ProfileClassID");

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                        DB.CreateCommand(SQLCommand.ToString());

                        using (DbDataReader SQLData = await DB.ExecuteReader(true))
                        {
                            // This is only a placeholder. count stays zero until the first row has
                            // been read, which keeps the placeholder out of the result when the
                            // first class ID arrives.
                            var profile = new IProfiles();
                            var count = 0;
                            while (await SQLData.ReadAsync())
                            {
                                var profileID = await DB.SQLGetId(SQLData, 0);
                                // A new class ID closes the current group. The previous profile is
                                // added unless it is already in the list, then a fresh profile is
                                // started from this row.
                                if (profile.ProfileClassID != profileID)
                                {
                                    if (count != 0)
                                        if (profiles.Find(P => P.ProfileClassID == profile.ProfileClassID) == null)
                                        profiles.Add(profile);

                                    profile = new IProfiles
                                    {
                                        ProfileClassID = profileID,
                                        Name = SQLData.GetString(1),
                                        MultipleSelect = !SQLData.IsDBNull(2) && SQLData.GetBoolean(2),
                                        Instances = new List<Instance>()
                                    };
                                }

                                count++;

                                // A null instance column, which the join yields for a class with
                                // no instances, becomes -1. The Find checks elsewhere stop such a
                                // profile from being added a second time.
                                var instanceID = SQLData.IsDBNull(3) ? -1 : await DB.SQLGetId(SQLData, 3);
                                if (instanceID == -1)
                                {
                                    // The reason for this is that we want to include the profile anyway if there is no instance related to it
                                    profiles.Add(profile);
                                }
                                else
                                {
                                    profile.Instances.Add(new Instance
                                    {
                                        ProfileInstanceID = instanceID,
                                        Name = SQLData.GetString(4),
                                        ProfileClassID = profileID
                                    });
                                }
                            }
                            // The last group is never closed inside the loop, so it is added here.
                            // Example: rows (1,a,10), (1,a,11), (2,b,null) add class 1 when class
                            // 2 starts, and add class 2 through the null branch. This check then
                            // skips class 2, giving [1 with 10 and 11, 2 with none].
                            if (profile.ProfileClassID > 0 && profiles.Find(P => P.ProfileClassID == profile.ProfileClassID) == null)
                                profiles.Add(profile);
                        }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Self-Service Profiles", ex);
            }

            return profiles;

        }
    }
}
