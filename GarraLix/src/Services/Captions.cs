/*
 * Turns caption names into display text, rewriting standard terms such as Client, Job or Service
 * Line into the words held in a one-row replacement table. MapCaption is the entry point. Until a
 * server load succeeds, each call runs LoadReplacements, which does one of two things: it fetches
 * the table online and caches it to PELNELINReplace.xml, or it reads that cache when offline.
 * LoadReplacements then calls LoadCaptions, which rebuilds captionsDS from the local database and
 * rewrites every stored caption through ReplaceText. MapCaption answers from captionsDS when it
 * can; otherwise it uses built-in defaults and adds the result to captionsDS, so the next call
 * finds it there.
 */
using System;
using System.Collections;
using System.Data;
using Newtonsoft.Json;
using GarraLix.Interfaces;
using GarraLix.Database;

namespace GarraLix.Services
{
	public class Captions : ITimesheetCaptions
    {
		/// <summary>
		/// Cache of captions with columns Category, Name and Caption. It stays null until
		/// LoadCaptions runs, and while it is null MapCaption skips both the lookup and the
		/// caching.
		/// </summary>
		DataSet captionsDS = null;
		/// <summary>
		/// First row of the replacement table: each column is a term and its value is the text that
		/// replaces it. While this is null, ReplaceText changes nothing and returns null.
		/// </summary>
		DataRow replacements = null;
		/// <summary>
		/// Set only after a server read returns at least one table. Until then every MapCaption
		/// call retries LoadReplacements, and loads from the offline XML cache leave it false.
		/// </summary>
		bool replacementsLoadedFromServer = false;
		/// <summary>
		/// Names of non-blank replacement columns outside the fixed set that ReplaceText handles
		/// itself; each name is used as both the search key and the column.
		/// </summary>
		ArrayList moreReplacements = new ArrayList();
		/// <summary>
		/// Semicolon-separated column indexes to skip for the rest of one ReplaceText pass. When a
		/// replacement value is itself a column name, that column is marked so the inserted word is
		/// not replaced again: if Job maps to Client, the Client passes that follow leave it alone.
		/// </summary>
		string skipReplace = "";
		
		public Captions()
		{
		}

		void LoadReplacements()
		{
			if (replacementsLoadedFromServer)
			{
				return;
			}

			// Offline with replacements already in memory there is nothing newer to read; offline
			// without them, the XML cache is read below.
			if (Timesheets.CurrentUser==null || !Timesheets.CurrentUser.ConnectedOnline)
			{
				if (replacements!=null)  // offline 
					return; 
			}

			DataSet replace = new DataSet();
			var sql = new PmsServerIO();
			bool connectionOverridden = false;
			try
			{
				// Online, the procedure result is fetched and cached; otherwise the XML cache from
				// an earlier online load is read, and a missing file throws into the catch block.
				if (Timesheets.CurrentUser!=null && Timesheets.CurrentUser.ConnectedOnline)
				{
					//Temporarily Override Server Connection
					if (PELNELINGlobal.UsingReplication())
					{
						// Under replication the query runs on the connection selected here and is
						// switched back straight after; connectionOverridden records the switch so
						// the catch block can undo it if the query throws.
						PELNELINGlobal.SetActiveServerConnection(1);
						connectionOverridden = true;
					}

					replace = sql.SelectDataSet("tsp_PELNELINReplace");

					//Reset Server Connection
					if (PELNELINGlobal.UsingReplication())
					{
						PELNELINGlobal.ResetActiveServerConnection();
						connectionOverridden = false;
					}

					// The cache file is written and the flag set only when the procedure returned
					// a table, so an empty result makes the next call retry.
					if (replace.Tables.Count>0)
					{
						replace.WriteXml(PELNELINGlobal.GetFullPmsPath("PELNELINReplace.xml"));
						replacementsLoadedFromServer=true;
					}
				}
				else
					replace.ReadXml(PELNELINGlobal.GetFullPmsPath("PELNELINReplace.xml"));

				// Only the first row is used; a table without rows leaves replacements as they
				// were, though captions are still reloaded.
				if (replace.Tables.Count>0 && replace.Tables[0].Rows.Count>0)
				{
					replacements = replace.Tables[0].Rows[0];
					// Rebuilt on each load so columns from an earlier table do not linger.
					moreReplacements.Clear();
					foreach (DataColumn column in replace.Tables[0].Columns)
					{
						// These columns already have explicit keys in ReplaceText, matched here
						// case-insensitively; every other column becomes an extra replacement
						// keyed by its own name.
						switch (column.ColumnName.ToLower())
						{
							case "clientreference":
							case "jobreference":
							case "chargeaccount":
							case "staffreference":
							case "job":
							case "client":
							case "staffforename":
							case "staffsurname":
							case "servicelinegroup":
							case "serviceline":
							case "timestampfield":
								break;
							default:
								// Blank or single-space values are skipped so they never wipe out
								// text.
								if (replacements[column.ColumnName].ToString().Length>0 
									&& replacements[column.ColumnName].ToString()!=""
									&& replacements[column.ColumnName].ToString()!=" ")
									moreReplacements.Add(column.ColumnName);
								break;
						}
					}
				}
				// Reloading after every read lets stored captions pick up the current
				// replacements.
				LoadCaptions();
			}
			catch
			{
				// Restores the server connection if the exception struck between the override and
				// its reset.
				if (connectionOverridden)
				{
					PELNELINGlobal.ResetActiveServerConnection();
				}
				// Guarantees captionsDS exists after a failure, while an already loaded cache is
				// kept.
				if (captionsDS == null)
				{
					LoadCaptions();
				}
			}
		}

		/// <summary>
		/// Replaces key, and key with its first letter's case flipped, by the value in columnName,
		/// matching the first letter's case: for key "Job" and value "matter", "Job and job"
		/// becomes "Matter and matter". Returns caption unchanged when the column is absent, blank
		/// or marked in skipReplace.
		/// </summary>
		string DoReplacement(string caption, string key, string columnName)
		{
			int ndx = replacements.Table.Columns.IndexOf(columnName);
			if (ndx!=-1 && skipReplace.IndexOf(ndx.ToString()+";")==-1 
				&& replacements[ndx].ToString().Length>0 
				&& replacements[ndx].ToString()!="" 
				&& replacements[ndx].ToString()!=" ")
			{
				int mark = replacements.Table.Columns.IndexOf(replacements[ndx].ToString()); 
				if (mark!=-1)
					skipReplace += mark.ToString()+";";
				string lowercasekey, replaceText, otherCaseText;
				// lowercasekey holds key with its first letter's case flipped, and otherCaseText
				// holds the value with the matching flip.
				if (char.IsLower(key, 0))
				{
					lowercasekey = key.Substring(0, 1).ToUpper() + key.Substring(1);
					replaceText = replacements[ndx].ToString().Substring(0, 1).ToLower() + replacements[ndx].ToString().Substring(1);
					otherCaseText = replaceText.Substring(0, 1).ToUpper() + replaceText.Substring(1);
				}
				else
				{
					lowercasekey = key.Substring(0, 1).ToLower() + key.Substring(1);
					replaceText = replacements[ndx].ToString().Substring(0, 1).ToUpper() + replacements[ndx].ToString().Substring(1);
					otherCaseText = replaceText.Substring(0, 1).ToLower() + replaceText.Substring(1);				
				}
				return caption.Replace(key, replaceText).Replace(lowercasekey, otherCaseText);
			}
			return caption;
		}

		/// <summary>
		/// Applies every DoReplacement in order and returns the result, or null when nothing
		/// changed or no replacements are loaded. Phrases such as "Client Ref" run before the
		/// single words they contain, so the phrase is replaced whole before "Client" alone is
		/// tried.
		/// </summary>
		string ReplaceText(string caption)
		{
			// Marks left over from the previous caption must not suppress replacements in this
			// one.
			skipReplace = "";
			string newCaption = null;

			if (replacements!=null)
			{
				newCaption = DoReplacement(caption, "Client Ref", "ClientReference");
				newCaption = DoReplacement(newCaption, "Client ref", "ClientReference");
				newCaption = DoReplacement(newCaption, "Job Ref", "JobReference");
				newCaption = DoReplacement(newCaption, "Job ref", "JobReference");
				newCaption = DoReplacement(newCaption, "Charge a/c", "ChargeAccount");
				newCaption = DoReplacement(newCaption, "Charge acc", "ChargeAccount");
				newCaption = DoReplacement(newCaption, "Chg a/c", "ChargeAccount");
				newCaption = DoReplacement(newCaption, "Staff Ref.", "StaffReference");
				newCaption = DoReplacement(newCaption, "Staff ref.", "StaffReference");
				newCaption = DoReplacement(newCaption, "Job", "Job");
				newCaption = DoReplacement(newCaption, "JOB", "Job");
				newCaption = DoReplacement(newCaption, "job", "Job");
				newCaption = DoReplacement(newCaption, "Client", "Client");
				newCaption = DoReplacement(newCaption, "CLIENT", "Client");
				newCaption = DoReplacement(newCaption, "client", "Client");
				newCaption = DoReplacement(newCaption, "Forename", "StaffForename");
				newCaption = DoReplacement(newCaption, "Surname", "StaffSurname");
				newCaption = DoReplacement(newCaption, "ServiceLineGroup", "ServiceLineGroup");
				newCaption = DoReplacement(newCaption, "Service Line Group", "ServiceLineGroup");
				newCaption = DoReplacement(newCaption, "Service line group", "ServiceLineGroup");
				newCaption = DoReplacement(newCaption, "ServiceLine", "ServiceLine");
				newCaption = DoReplacement(newCaption, "Service Line", "ServiceLine");
				newCaption = DoReplacement(newCaption, "Service line", "ServiceLine");
				// Extra columns run after all fixed terms.
				foreach (string s in moreReplacements)
				{
					newCaption = DoReplacement(newCaption, s, s);
				}
				// Null tells callers to keep the caption they already have.
				if (newCaption==caption)
					newCaption=null;
			}
			return newCaption;
		}

		/// <summary>
		/// Reads stored captions from the local database. When there is no local database or the
		/// query fails, it starts an empty table with the same three columns instead. With
		/// replacements loaded, every caption is rewritten in place and the table is saved to
		/// PELNELINCaptions.xml.
		/// </summary>
		void LoadCaptions()
		{
			if (PELNELINGlobal.hasLocalDatabase)
			{
				try
				{ 
					captionsDS = Timesheets.PELNELINLocalSQL.SelectNamedDataSet("Captions", "select Category, Name, Caption from PELNELINCaptions");
				}
				catch
				{
					captionsDS = null;
				}
			}
			if (captionsDS == null)
			{
				captionsDS = new DataSet("Captions");
				captionsDS.Tables.Add("Captions");
				captionsDS.Tables["Captions"].Columns.Add("Category", typeof(string));
				captionsDS.Tables["Captions"].Columns.Add("Name", typeof(string));
				captionsDS.Tables["Captions"].Columns.Add("Caption", typeof(string));
			}
			if (replacements!=null)
			{
				// Index 2 is Caption, matching the column order of both the query and the empty
				// table.
				foreach (DataRow captionRow in captionsDS.Tables[0].Rows)
				{
					string newCaption = ReplaceText(captionRow[2].ToString());
					if (newCaption!=null)
					{
						captionRow[2]=newCaption;
					}
				}
				captionsDS.WriteXml(PELNELINGlobal.GetFullPmsPath("PELNELINCaptions.xml"));
			}
		}

		/// <summary>
		/// Inserts a local caption row only when none exists for that category and name, so an
		/// existing caption is never overwritten.
		/// </summary>
		void LogCaption(string Category, string Name, string Caption)
		{
		  if (PELNELINGlobal.hasLocalDatabase)
		  {
			Object val = Timesheets.PELNELINLocalSQL.SelectScalar("select Caption from PELNELINCaptions where Category = ? and Name = ?", Category, Name);
			if (val==null)
			  Timesheets.PELNELINLocalSQL.ExecuteNonQuery("Insert into PELNELINCaptions (Category,Name,Caption) values (?,?,?)", Category, Name, Caption );
		  }
		}
		
		/// <summary>
		/// Uses category "Default" and the caption name as the current caption.
		/// </summary>
		public string MapCaption (string captionName)
		{
			return MapCaption(captionName, "Default", captionName);
		}

		public string MapCaption (string captionName, string category)
		{
			return MapCaption(captionName, category, captionName);
		}

		/// <summary>
		/// Returns the text to show for captionName in category, or null when the cached caption
		/// equals currentCaption, so the caller can keep what it shows. Any exception returns
		/// currentCaption.
		/// </summary>
		public string MapCaption (string captionName, string category, string currentCaption)
		{  
			try
			{
				// Only the first calls pay for the server query; once it succeeds this check skips
				// it.
				if (!replacementsLoadedFromServer)
				{
					LoadReplacements();
				}
                
				if (captionsDS != null)
				{
					try
					{
						// Single quotes are doubled so names containing them keep the filter
						// expression valid; a filter error falls through to the defaults below.
						DataRow[] rows = captionsDS.Tables[0].Select(string.Format("Category = '{0}' and Name = '{1}'", category.Replace("'","''"), captionName.Replace("'","''")));
						if (rows.Length>0)
						{
							if (currentCaption==rows[0]["Caption"].ToString())
								return null;
							return rows[0]["Caption"].ToString();
						}
					}
					catch
					{
					}
				}
                
				// Not cached yet: start from currentCaption, overriding a few known names with
				// built-in text.
				string Caption = currentCaption;

                switch (captionName)
                {
                    case "StaffID":
                        Caption = "Staff ID";
                        break;
                    case "StaffRef":
                        Caption = "Staff Ref.";
                        break;
                    case "TSCApplies":
                        Caption = "TSC applies";
                        break;
                    case "StartDate":
                        Caption = "Staff start date";
                        break;
                    case "LeaveDate":
                        Caption = "Staff leave date";
                        break;
					case "LastApproved":
                        Caption = "Last approved TS";
                        break;
                    case "WorkgroupName":
                        Caption = "Workgroup name";
                        break;
                }
				if (captionsDS != null)
				{
					// Names starting with DDDGVT are returned without being cached; names shorter
					// than seven characters are always cached.
					if (captionName.Length < 7 || captionName.Length > 6 && captionName.Substring(0, 6) != "DDDGVT")
					{
						object[] fields = new object[3]{category, captionName, Caption};
						string newCaption = ReplaceText(Caption);
						if (newCaption!=null)
						{
							fields[2]=newCaption;
							Caption = newCaption;
						}
						// Once cached, later calls take the lookup path and get null when
						// unchanged, whereas this first call returns the text even if it equals
						// currentCaption.
						captionsDS.Tables[0].Rows.Add(fields);
					}
				}
                
				return Caption;
			}
			catch
			{
				return currentCaption;
			}
		}
	}
}
