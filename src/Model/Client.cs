/*
 * Models a client that wants a set of equipment and grows satisfied as the player buys matching
 * pieces, earning a daily coin reward once fully satisfied. Instances are built lazily through
 * Get, cached per id, and load their data from Database.Instance: the client record, the wanted
 * equipment, questions already asked and equipment already selected. Selecting equipment charges
 * the player, recomputes satisfaction, sends analytics events and marks the database dirty. The
 * last collection date is kept in PlayerPrefs under a key per city and client, so it survives
 * independently of the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Model
{
    public class Client : IEquatable<Client>
    {
        /// <summary>
        /// Cache of built clients keyed by id; it stays null until the first Get and is set back to
        /// null by DestroyAll.
        /// </summary>
        private static Dictionary<int, Client> _instances = null;

        /// <summary>
        /// Avatar sprites keyed by avatar number, which Avatar reads; they must be registered here
        /// before Avatar is read, or the dictionary lookup throws.
        /// </summary>
        public static Dictionary<int, Sprite> ClientSprites = new Dictionary<int, Sprite>();

        public string Name;
        public string Description;
        public string Job;
        public string Type;
        public List<Equipment> Equipments;
        public List<ClientQuestion> Questions;
        public List<Equipment> SelectedEquipments;

        /// <summary>
        /// Coins returned by one successful Collect; this default is replaced by the remote setting
        /// "ClientCollectCount" when one exists.
        /// </summary>
        public int CollectCount = 20;
        /// <summary>
        /// Satisfaction value that counts as full; this default can be replaced by the remote
        /// setting "ClientSatisfactionMax".
        /// </summary>
        public int SatisfactionMax = 2223;

        private readonly int _id;
        private readonly int _avatar;

        private int _satisfaction;

        private Client(int id)
        {
            // _id must be set first, because the ClientItem property reads
            // Database.Instance.Clients[_id].
            _id = id;
            Name = ClientItem.clientName;
            Description = ClientItem.clientDescription;
            Job = ClientItem.clientJob;
            Type = ClientItem.clientType;
            CollectCount = RemoteSettings.GetInt("ClientCollectCount", CollectCount);
            SatisfactionMax = RemoteSettings.GetInt("ClientSatisfactionMax", SatisfactionMax);
            _avatar = ClientItem.clientAvatar;
            Questions = new List<ClientQuestion>();
            Equipments = new List<Equipment>();
            SelectedEquipments = new List<Equipment>();

            // Builds one question per wanted equipment and keeps Questions and Equipments in the
            // same order, marking a question as asked when a saved asked question has the same
            // equipment id.
            foreach (var clientEquipment in Database.Instance.ClientsEquipments[id])
            {
                var question = new ClientQuestion(clientEquipment);
                if (Database.Instance.AskedQuestions.ContainsKey(id))
                {
                    foreach (var askedQuestionItem in Database.Instance.AskedQuestions[id])
                    {
                        if (askedQuestionItem.equipmentId != clientEquipment.equipmentId)
                        {
                            continue;
                        }

                        question.Asked = true;
                        break;
                    }
                }

                Questions.Add(question);
                Equipments.Add(Database.Instance.Equipments[clientEquipment.equipmentId]);
            }

            // Without saved selections the constructor returns early: Compute is skipped,
            // satisfaction stays 0 and the stored collect date is left as it is.
            if (!Database.Instance.SelectedEquipments.ContainsKey(id))
            {
                return;
            }

            foreach (var selectedEquipmentItem in Database.Instance.SelectedEquipments[id])
            {
                SelectedEquipments.Add(Database.Instance.Equipments[selectedEquipmentItem.equipmentId]);
            }
            Compute();
            // A client below full satisfaction loses its stored collect date, so the next time it
            // reaches full satisfaction it can collect at once.
            if (Satisfaction < SatisfactionMax)
            {
                LastCollectDate = null;
            }
        }

        /// <summary>
        /// Returns the cached client or builds one on first request, so every caller holding the
        /// same id shares one object and its event subscribers.
        /// </summary>
        public static Client Get(int id)
        {
            if (_instances == null)
            {
                _instances = new Dictionary<int, Client>();
            }

            if (!_instances.ContainsKey(id))
            {
                _instances[id] = new Client(id);
            }

            return _instances[id];
        }

        public static IEnumerable<Client> GetAll()
        {
            // Lazily builds or fetches a client for each id in the database.
            return Database.Instance.Clients.Keys.Select(Get);
        }

        public static int Count
        {
            get
            {
                // Counts records in the database, not the clients cached so far.
                return Database.Instance.Clients.Count;
            }
        }

        /// <summary>
        /// Drops the cache; later Get calls build fresh clients from the current database.
        /// </summary>
        public static void DestroyAll()
        {
            _instances = null;
        }

        public int Id
        {
            get
            {
                return _id;
            }
        }

        public Sprite Avatar
        {
            get
            {
                return ClientSprites[_avatar];
            }
        }
        private ClientItem ClientItem
        {
            get
            {
                return Database.Instance.Clients[_id];
            }
        }

        public bool HasCollect
        {
            get
            {
                // Collectable when satisfaction is full and either no date is stored or the stored
                // date falls on an earlier calendar day than today.
                return Satisfaction >= SatisfactionMax && (!LastCollectDate.HasValue || DateTime.Now.Date > (LastCollectDate ?? DateTime.Now).Date);
            }
        }

        private string CollectDateKey
        {
            get
            {
                // Keys include the player's city, so the same client id has a separate collect
                // date in each city.
                return "City" + Player.Instance.CityId + "Client" + Id + "LastCollectDate";
            }
        }

        private DateTime? LastCollectDate
        {
            get
            {
                try
                {
                    // A missing key gives an empty string, which fails to parse and so yields
                    // null.
                    var dateStr = PlayerPrefs.GetString(CollectDateKey);
                    // Parsing and writing both use the en-US culture so the stored text reads back
                    // the same whatever the device locale.
                    return DateTime.Parse(dateStr, CultureInfo.GetCultureInfo("en-US"));
                }
                catch (FormatException)
                {
                    return null;
                }
            }
            set
            {
                if (!value.HasValue)
                {
                    PlayerPrefs.DeleteKey(CollectDateKey);
                    return;
                }

                PlayerPrefs.SetString(CollectDateKey, value.Value.ToString(CultureInfo.GetCultureInfo("en-US")));
            }
        }

        public int Satisfaction
        {
            get { return _satisfaction; }
            private set
            {
                // Setting an unchanged value is a no-op; otherwise subscribers receive the old and
                // new values after the field is updated.
                if (Equals(_satisfaction, value))
                {
                    return;
                }

                var oldValue = _satisfaction;
                _satisfaction = value;
                if (SatisfactionChangeEvent != null)
                {
                    SatisfactionChangeEvent(oldValue, value);
                }
            }
        }

        public delegate void SatisfactionChangeAction(int oldValue, int newValue);
        public event SatisfactionChangeAction SatisfactionChangeEvent;

        public int NumGoodEquipments
        {
            get
            {
                // Counts selected items that appear in the wanted list; a duplicate selection of a
                // wanted item counts each time.
                return SelectedEquipments.Count(e => Equipments.Contains(e));
            }
        }

        private void Compute()
        {
            // Integer math multiplies before dividing, so with SatisfactionMax 2223, 3 matching
            // selections and 4 wanted items the result is 2223 * 3 / 4 = 1667.
            var numSelectedGoodEquipments = SelectedEquipments.Count(selectedEquipment => Equipments.Contains(selectedEquipment));
            Satisfaction = SatisfactionMax * numSelectedGoodEquipments / Equipments.Count;
        }

        /// <summary>
        /// Returns true for an already asked question without charging; otherwise returns false if
        /// coins fall short of the price, or charges the price, marks the question asked and flags
        /// the database for saving.
        /// </summary>
        public bool AskQuestion(ClientQuestion clientQuestion)
        {
            if (clientQuestion.Asked)
            {
                return true;
            }

            if (Player.Instance.Coins < clientQuestion.Price)
            {
                Debug.Log("Not enough coins for ask question " + clientQuestion);
                return false;
            }

            Debug.Log("Ask question " + clientQuestion);
            Player.Instance.Coins -= clientQuestion.Price;
            clientQuestion.Asked = true;
            Database.Instance.IsDirty = true;

            return true;
        }

        /// <summary>
        /// Returns 0 when nothing can be collected; otherwise stamps the current time, blocking a
        /// further collect until the calendar date changes, and returns the reward without adding
        /// it to the player.
        /// </summary>
        public int Collect()
        {
            if (!HasCollect) {
                return 0;
            }

            LastCollectDate = DateTime.Now;
            return CollectCount;
        }

        /// <summary>
        /// Adds equipment, or swaps it in for replace; choosing the same item as replace does
        /// nothing and charges nothing.
        /// </summary>
        public void SelectEquipment(Equipment equipment, Equipment replace = null)
        {
            if (replace != null && equipment.Equals(replace))
            {
                return;
            }

            Debug.Log("Previously selected : " + string.Join(", ", SelectedEquipments.Select(x => x.Id.ToString()).ToArray()));

            // Coins are checked before the list changes, so a failed purchase leaves the selection
            // untouched.
            if (Player.Instance.Coins < equipment.Price)
            {
                Debug.Log("Not enough coins for set equipment " + equipment);
                return;
            }

            if (replace != null)
            {
                // Replacement is matched by Id; if replace is not currently selected, an exception
                // is thrown before any coins are spent.
                var pos = SelectedEquipments.FindIndex(e => e.Id == replace.Id);
                if (pos < 0)
                {
                    throw new Exception(replace + " not found in selected equipments");
                }

                Debug.Log("Replace client equipment " + replace + " by " + equipment);
                SelectedEquipments[pos] = equipment;
            }
            else
            {
                Debug.Log("Set client equipment " + equipment);
                SelectedEquipments.Add(equipment);
            }

            Debug.Log("New selected : " + string.Join(", ", SelectedEquipments.Select(x => x.Id.ToString()).ToArray()));

            // The full price of the new item is charged; nothing is refunded for a replaced item.
            Player.Instance.Coins -= equipment.Price;
            Compute();

            // Only a wanted item reports an achievement step, with the current number of matching
            // selections as the step index.
            if (Equipments.Contains(equipment))
            {
                AnalyticsEvent.AchievementStep(NumGoodEquipments, Name, new Dictionary<string, object> {
					{
						"UserId",
						Player.Instance.Id
					},
					{
						"UserName",
						Player.Instance.Name
					},
					{
						"AgencyName",
						Player.Instance.AgencyName
					},
					{
						"CityId",
						Player.Instance.CityId
					},
					{
						"CityName",
						Player.Instance.CityName
					},
					{
						"ClientName",
						Name
					},
					{
						"EquipmentName",
						equipment.Name
					}
				});
            }


            // Reported after every selection made while satisfaction is full, not only at the
            // moment it first becomes full.
            if (Satisfaction >= SatisfactionMax)
            {
                AnalyticsEvent.AchievementUnlocked(Name, new Dictionary<string, object> {
					{
						"UserId",
						Player.Instance.Id
					},
					{
						"UserName",
						Player.Instance.Name
					},
					{
						"AgencyName",
						Player.Instance.AgencyName
					},
					{
						"CityId",
						Player.Instance.CityId
					},
					{
						"CityName",
						Player.Instance.CityName
					}
				});
            }

            Database.Instance.IsDirty = true;
        }

        #region Overrides of ToString()
        public override string ToString()
        {
            // Appends the id and name to the type name given by the base ToString.
            return string.Format(base.ToString() + " (id={0}, name={1})", _id, Name);
        }
        #endregion

        #region Equality members

        /// <summary>
        /// Clients are equal when their ids match, consistent with the cache holding one client per
        /// id.
        /// </summary>
        public bool Equals(Client other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return _id == other._id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact Client type, so an instance of a derived type never equals a
            // Client.
            if (obj.GetType() != typeof(Client)) return false;
            return Equals((Client)obj);
        }

        public override int GetHashCode()
        {
            // The id is the hash, matching the id-based equality.
            return _id;
        }

        public static bool operator ==(Client left, Client right)
        {
            // Uses static object.Equals, which handles null operands before calling the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(Client left, Client right)
        {
            return !Equals(left, right);
        }
        #endregion
    }
}
