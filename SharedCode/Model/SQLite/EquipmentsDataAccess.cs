/*
 * Keeps a local SQLite table of equipment records in step with JSON downloaded from the
 * "equipment" controller, and answers code lookups and free-text searches against that table. The
 * overrides give the base class its controller name, progress weight and table reset.
 * DidDownloadNewData parses a download, splits it into inserts, updates and deletes, and writes
 * them in batches of 1000 while raising DataAccessInsertProgress. Every database call here holds
 * FlightResourcesDbMan.CollisionLock. Search breaks the query into words, gathers candidates by
 * IATA, ICAO and text matches, scores each one and returns them by descending score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SharedCode.Model.SQLite {
	
	public class EquipmentsDataAccess : DataAccess {
		private global::SQLite.SQLiteConnection database;

		public EquipmentsDataAccess(FlightResourcesDbMan dbMan) : base(dbMan) {
			// The connection comes from the platform DependencyService, and CreateTable ensures
			// the Equipment table exists before any query or sync touches it.
			this.database = DependencyService.Get<IDatabaseConnection>().DbConnection();
			this.database.CreateTable<Equipment>();
		}

		#region - Override Methods

		protected override string MfapiController() {
			return "equipment";
		}

        public override double UpdateProgressWeight() {
            return 0.1;
        }

        /// <summary>
        /// Drop and recreate run under one lock so no other locked reader runs while the table is
        /// missing.
        /// </summary>
        protected override void DeleteAllRows() {
			lock(FlightResourcesDbMan.CollisionLock) {
				this.database.DropTable<Equipment>();
				this.database.CreateTable<Equipment>();
			}
		}

		/// <summary>
		/// Returns false for empty text, unparseable JSON or a response without an equipments list.
		/// It returns true for an empty list without touching the table, so an empty download keeps
		/// every stored row.
		/// </summary>
		protected override bool DidDownloadNewData(string downloadedData) {
			FlightStatusApp.Model.SQLite.MFEquipmentsJsonResponse response = null;
			try {
				response = !string.IsNullOrEmpty(downloadedData) ? Newtonsoft.Json.JsonConvert.DeserializeObject<FlightStatusApp.Model.SQLite.MFEquipmentsJsonResponse>(downloadedData) : null;
			} catch (Newtonsoft.Json.JsonException) {
				return false;
			}
			if (response == null || response.equipments == null) {
				return false;
			} else if (response.equipments.Count == 0) {
				return true;
			}

			// The stored IDs drive the split between updates and inserts, and the full stored rows
			// are kept so that the deletions can be found.
			List<int> existingEquipmentIDs = this.database.Table<Equipment>().ToList().Select(a => a.EquipmentID).ToList();
			List<Equipment> previousEquipments = this.database.Table<Equipment>().ToList();
			
			List<Equipment> downloadedEquipments = response.equipments;
			List<Equipment> equipmentsToUpdate = downloadedEquipments.Where(a => existingEquipmentIDs.Contains(a.EquipmentID)).ToList();
			List<Equipment> equipmentsToInsert = downloadedEquipments.Except(equipmentsToUpdate).ToList();
			// Both Except calls compare objects created separately from the database and from
			// JSON, so what counts as shared or absent follows Equipment's equality comparison.
			List<Equipment> equipmentsToDelete = previousEquipments.Except(downloadedEquipments).ToList();

			try {
				List<List<Equipment>> insertBatches = null;
				double totalCount = 0.0;
				if(equipmentsToInsert != null && equipmentsToInsert.Count > 0) {
					// Position divided by 1000 forms the groups, so 2500 inserts become batches of
					// 1000, 1000 and 500. totalCount counts batches, not rows.
					insertBatches = equipmentsToInsert.Select((x, i) => new { Index = i, Value = x }).GroupBy(x => x.Index / 1000).Select(x => x.Select(v => v.Value).ToList()).ToList();
					if(insertBatches != null) {
						totalCount += insertBatches.Count;
					}
				}
				List<List<Equipment>> updateBatches = null;
				if(equipmentsToUpdate != null && equipmentsToUpdate.Count > 0) {
					updateBatches = equipmentsToUpdate.Select((x, i) => new { Index = i, Value = x }).GroupBy(x => x.Index / 1000).Select(x => x.Select(v => v.Value).ToList()).ToList();
					if(updateBatches != null) {
						totalCount += updateBatches.Count;
					}
				}
				// updateCount runs across both loops, so the reported fraction reaches 1.0 only
				// after the last update batch. For example, 3 insert batches and 1 update batch
				// report 0.25, 0.5, 0.75 and 1.0.
				double updateCount = 0.0;
				if(insertBatches != null) {
					// The lock is held across the whole insert loop, so other locked readers wait
					// until every batch is written.
					lock(FlightResourcesDbMan.CollisionLock) {
						foreach(List<Equipment> batchList in insertBatches) {
							updateCount += 1.0;
							this.database.InsertAll(batchList);
							DataAccessInsertProgress?.Invoke(this, updateCount/totalCount);
						}
					}
				}
				if(updateBatches != null) {
					lock(FlightResourcesDbMan.CollisionLock) {
						foreach(List<Equipment> batchList in updateBatches) {
							updateCount += 1.0;
							this.database.UpdateAll(batchList);
							DataAccessInsertProgress?.Invoke(this, updateCount/totalCount);
						}
					}
				}
				// Deletions run after progress has reached 1.0 and are not reported. Each one
				// takes the lock separately through DeleteEquipment.
				foreach(Equipment equipmentToDelete in equipmentsToDelete) {
					this.DeleteEquipment(equipmentToDelete);
				}
				return true;

			}
			catch(Exception) {
				return false;
			}
		}

		#endregion

		#region - Delete Methods

		/// <summary>
		/// Negative IDs are skipped. The ID is passed as the primary key, and zero is still sent to
		/// Delete.
		/// </summary>
		public void DeleteEquipment(Equipment equipment) {
			if (equipment.EquipmentID >= 0) {
				lock(FlightResourcesDbMan.CollisionLock) {
					this.database.Delete<Equipment>(equipment.EquipmentID);
				}
			}
		}

		#endregion

		#region - Fetch Methods

		public Equipment GetDefaultEquipment() {
			Equipment equipment = null;
			lock(FlightResourcesDbMan.CollisionLock) {
				// Returns the row whose ICAO is "ZZZ", or null if there is none.
				equipment = this.database.Table<Equipment>().FirstOrDefault(a => a.Icao == "ZZZ");
			}
			return equipment;
		}

		public Equipment GetEquipmentWithID(int equipmentID) {
			Equipment equipment = null;
			// Unlike DeleteEquipment, this lookup treats zero as well as negative IDs as invalid
			// and returns null without querying.
			if(equipmentID <= 0) {
				return equipment;
			}
			lock(FlightResourcesDbMan.CollisionLock) {
				equipment = this.database.Table<Equipment>().FirstOrDefault(a => a.EquipmentID == equipmentID);
			}
			return equipment;
		}

		/// <summary>
		/// Returns an empty list for a null or empty ID list, and otherwise every stored row whose
		/// ID is in it.
		/// </summary>
		public List<Equipment> GetEquipmentsWithIDs(List<int> equipmentIDs) {
			List<Equipment> equipments = new List<Equipment>();
			if(equipmentIDs == null || equipmentIDs.Count() == 0) {
				return equipments;
			}
			lock(FlightResourcesDbMan.CollisionLock) {
                equipments.AddRange(this.database.Table<Equipment>().Where(a => equipmentIDs.Contains(a.EquipmentID)).ToList());
            }
			return equipments;
		}

        public List<Equipment> GetEquipmentsWithICAO(string icao) {
            List<Equipment> equipments = new List<Equipment>();
            if (string.IsNullOrWhiteSpace(icao)) {
                return equipments;
            }
            lock (FlightResourcesDbMan.CollisionLock) {
                // The argument is uppercased but the column is compared as stored, so only rows
                // stored in uppercase can match.
                equipments.AddRange(this.database.Table<Equipment>().Where(a => a.Icao == icao.ToUpper()));
            }
            return equipments;
        }

        public List<Equipment> GetEquipmentsWithIATA(string iata) {
            List<Equipment> equipments = new List<Equipment>();
            if (string.IsNullOrWhiteSpace(iata)) {
                return equipments;
            }
            lock (FlightResourcesDbMan.CollisionLock) {
                equipments.AddRange(this.database.Table<Equipment>().Where(a => a.Iata == iata.ToUpper()));
            }
            return equipments;
        }

        public List<Equipment> GetEquipmentsWithIcaoCodes(List<string> icaoCodes) {
            List<Equipment> equipments = new List<Equipment>();
            if (icaoCodes == null || icaoCodes.Count() == 0) {
                return equipments;
            }
            // ConvertAll builds a new list, so the caller's list is left unchanged before the
            // uppercase codes are matched against Icao.
            icaoCodes = icaoCodes.ConvertAll(i => i.ToUpper());
            lock (FlightResourcesDbMan.CollisionLock) {
                equipments.AddRange(this.database.Table<Equipment>().Where(a => icaoCodes.Contains(a.Icao)).ToList());
            }
            return equipments;
        }

        public List<Equipment> GetEquipmentsWithIataCodes(List<string> iataCodes) {
            List<Equipment> equipments = new List<Equipment>();
            if (iataCodes == null || iataCodes.Count() == 0) {
                return equipments;
            }
            iataCodes = iataCodes.ConvertAll(i => i.ToUpper());
            lock (FlightResourcesDbMan.CollisionLock) {
                equipments.AddRange(this.database.Table<Equipment>().Where(a => iataCodes.Contains(a.Iata)).ToList());
            }
            return equipments;
        }

        public List<Equipment> GetEquipmentsMatchingSearchField(string searchField) {
            if(string.IsNullOrWhiteSpace(searchField)) {
                return new List<Equipment>();
            }

            // The set of distinct punctuation characters in the query trims the query words here
            // and, later, the name words of each candidate. For "A320, Boeing" the set is {','}
            // and the words are "A320" and "Boeing". Single-character words are dropped.
            char[] punctuation = searchField.Where(char.IsPunctuation).Distinct().ToArray();
            List<string> substrings = searchField.Split().Select(x => x.Trim(punctuation)).ToList();
            substrings.RemoveAll(x => x.Length <= 1);
            
            List<Equipment> equipments = new List<Equipment>();
            foreach(string substring in substrings) {
                if(string.IsNullOrEmpty(substring)) {
                    continue;
                }
                // A two-letter word is tried only as an IATA code. A three-letter word is tried as
                // an ICAO code and as text, and longer words only as text.
                if(substring.Length == 2) {
                    List<Equipment> iataMatches = this.GetEquipmentsWithIATA(substring);
                    if (iataMatches != null && iataMatches.Count > 0) {
                        equipments.AddRange(iataMatches);
                    }
                }
                if(substring.Length == 3) {
                    List<Equipment> icaoMatches = this.GetEquipmentsWithICAO(substring);
                    if(icaoMatches != null && icaoMatches.Count > 0) {
                        equipments.AddRange(icaoMatches);
                    }
                }
                if(substring.Length >= 3) {
                    equipments.AddRange(this.GetEquipmentsMatchingText(substring));
                }
            }

            // Distinct relies on Equipment's equality comparison to merge a row that several words
            // matched.
            equipments = equipments.Distinct().ToList();

            List<Dictionary<string, object>> orderedRankings = new List<Dictionary<string, object>>();
            foreach(Equipment equipment in equipments) {
                // Scoring tokens are IATA, ICAO, manufacturer, model, and the split words of Name
                // and DefaultName. RemoveAll then drops every token of two characters or fewer,
                // which removes the empty placeholders and any two-letter IATA code before
                // scoring.
                List<string> subSubstrings = new List<string>();
                if(!string.IsNullOrWhiteSpace(equipment.Iata)) {
                    subSubstrings.Add(equipment.Iata);
                }   else {
                    subSubstrings.Add("");
                }
                if(!string.IsNullOrWhiteSpace(equipment.Icao)) {
                    subSubstrings.Add(equipment.Icao);
                }   else {
                    subSubstrings.Add("");
                }
                if(!string.IsNullOrWhiteSpace(equipment.Manufacturer)) {
                    subSubstrings.Add(equipment.Manufacturer);
                }   else {
                    subSubstrings.Add("");
                }
                if(!string.IsNullOrWhiteSpace(equipment.Model)) {
                    subSubstrings.Add(equipment.Model);
                }   else {
                    subSubstrings.Add("");
                }
                if(!string.IsNullOrWhiteSpace(equipment.Name)) {
                    subSubstrings.AddRange(equipment.Name.Split().Select(x => x.Trim(punctuation)).ToList());
                }
                if(!string.IsNullOrWhiteSpace(equipment.DefaultName)) {
                    subSubstrings.AddRange(equipment.DefaultName.Split().Select(x => x.Trim(punctuation)).ToList());
                }
                subSubstrings.RemoveAll(x => x.Length <= 2);

                double searchScore = SearchScore(substrings, subSubstrings);

                Dictionary<string, object> info = new Dictionary<string, object>() {
                    { ScoreKey, searchScore },
                    { ObjectKey, equipment},
                };
                // Walks to the first entry with a lower score, which keeps the list in descending
                // order and keeps arrival order among equal scores. With scores [5, 3], a new 3
                // lands at index 2 and a new 4 at index 1.
                int i = 0;
                foreach(Dictionary<string, object> rankedObject in orderedRankings) {
                    double currentScore = (double)rankedObject[ScoreKey];
                    if (searchScore > currentScore) {
                        break;
                    }
                    i += 1;
                }
                if(i >= orderedRankings.Count) {
                    orderedRankings.Add(info);
                }   else {
                    orderedRankings.Insert(i, info);
                }
            }
            List<Equipment> rankedEquipments = new List<Equipment>();
            // The ranked entries are unwrapped, and only objects whose exact runtime type is
            // Equipment are kept.
            foreach(object rankedObject in this.GetObjectsFromOrderedRankings(orderedRankings, substrings.Count)) {
                if(rankedObject.GetType() == typeof(Equipment)) {
                    rankedEquipments.Add((Equipment)rankedObject);
                }
            }
            return rankedEquipments;
        }

        private List<Equipment> GetEquipmentsMatchingText(string text) {
            List<Equipment> equipments = new List<Equipment>();
            if (string.IsNullOrWhiteSpace(text)) {
                return equipments;
            }
            // The text is uppercased once, and each column is uppercased in the query, so the
            // substring match ignores case across manufacturer, model, name and default name.
            text = text.ToUpper();
            lock (FlightResourcesDbMan.CollisionLock) {
                equipments.AddRange(this.database.Table<Equipment>().Where(a =>
                    a.Manufacturer.ToUpper().Contains(text) || a.Model.ToUpper().Contains(text) || a.Name.ToUpper().Contains(text) || a.DefaultName.ToUpper().Contains(text)).ToList());
            }
            return equipments;
        }

        #endregion
    }
}
