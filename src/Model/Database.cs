/*
 * Loads and saves one player's city game state by posting forms to a single server script, keeping
 * the results in public collections on a lazily created singleton. Each fetch sets its collection
 * to null, starts a coroutine on GameManager and fills the collection in a callback. SendForm
 * raises the private DataProcessedEvent only when that callback reports success.
 * OnDataProcessedEvent, subscribed in the constructor, uses the _isFetch flags to see which batch
 * is pending, starts the city-dependent fetches once a city is known, and sets IsDataComplete when
 * every collection of the batch is non-null, which raises DataCompleteEvent. Writes report through
 * DataPushedEvent, and IsDirty marks unsaved local changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Model
{
    public class Database
    {
        private static Database _instance;

        /// <summary>
        /// Keyed by clientId, and null while its fetch is pending or after it failed.
        /// </summary>
        public Dictionary<int, ClientItem> Clients;
        public Dictionary<int, CityItem> Cities;

        /// <summary>
        /// Equipment grouped by clientType, then keyed by equipmentId; filled from the same
        /// response as Equipments but holding its own Equipment instances.
        /// </summary>
        public Dictionary<string, Dictionary<int, Equipment>> SortedEquipments;
        public Dictionary<int, Equipment> Equipments;
        /// <summary>
        /// Lists keyed by clientId; a client with no rows has no key rather than an empty list.
        /// </summary>
        public Dictionary<int, List<ClientEquipmentItem>> ClientsEquipments;
        /// <summary>
        /// Holds only the rows for the current City, keyed by clientId the same way as
        /// ClientsEquipments.
        /// </summary>
        public Dictionary<int, List<SelectedEquipmentItem>> SelectedEquipments;
        public Dictionary<int, List<AskedQuestionItem>> AskedQuestions;
        public List<UserScoreItem> UserCityScores;
        public List<AgencyScoreItem> AgencyCityScores;

        public List<MiniGameScoreItem> UserMiniGameScores;
        /// <summary>
        /// Keyed by gameId, so if several rows share a game the last one read wins.
        /// </summary>
        public Dictionary<int, MiniGameScoreItem> BestMiniGameScores;

        /// <summary>
        /// The default city picked by FetchCity (the lowest cityId) or the one just built by
        /// PushCity; Player reads coins and points through it.
        /// </summary>
        public CityItem City;
        /// <summary>
        /// Set by local changes to the city, scores or coins; SaveCityProgress sends data only
        /// while it is true.
        /// </summary>
        public bool IsDirty;

        private Database()
        {
            UserMiniGameScores = new List<MiniGameScoreItem>();
            // Handling responses depends on this subscription to a static event, and Destroy
            // removes it again.
            DataProcessedEvent += OnDataProcessedEvent;
        }

        public static Database Instance
        {
            // Built on first access, so after Destroy the next access yields a fresh instance with
            // every collection null except an empty UserMiniGameScores.
            get { return _instance ?? (_instance = new Database()); }
        }

        public static void Destroy()
        {
            // Unsubscribe first, since the static event would otherwise keep calling the discarded
            // instance when a pending request completes.
            if (_instance != null)
                DataProcessedEvent -= _instance.OnDataProcessedEvent;
            _instance = null;
        }

        public delegate void DataCompleteAction();
        private delegate void DataProcessedAction(string data);
        public delegate void DataPushedAction(bool success);

        public static event DataPushedAction DataPushedEvent;
        private static event DataProcessedAction DataProcessedEvent;
        public static event DataCompleteAction DataCompleteEvent;

        /// <summary>
        /// Marks which batch is awaited; each is set by its public Fetch method and cleared in
        /// OnDataProcessedEvent once its data is complete, and several can be set at once.
        /// </summary>
        private bool _isFetchAllCityData;
        private bool _isFetchAllCityScores;
        private bool _isFetchBestMiniGameScores;

        private const string QueryScriptUrl = "/php/query.php";

        private bool _isDataComplete;
        public bool IsDataComplete
        {
            get { return _isDataComplete; }
            set
            {
                // DataCompleteEvent fires only on a false-to-true change; setting true while
                // already true, or setting false, raises nothing.
                if (!_isDataComplete && value)
                {
                    _isDataComplete = true;
                    Debug.Log("DataComplete");
                    if (DataCompleteEvent != null)
                        DataCompleteEvent();
                }

                _isDataComplete = value;
            }
        }

        public delegate bool ProcessResponseText(string response, object args);

        /// <summary>
        /// Coroutine that posts the form and hands the body to callback, which gets null on a
        /// transport error or an empty body. The callback's boolean result decides whether
        /// DataProcessedEvent fires, and that event drives the completion logic; args is passed
        /// through unchanged.
        /// </summary>
        public static IEnumerator SendForm(string url, WWWForm form, ProcessResponseText callback, object args = null)
        {
            // The form bytes are decoded only to build the log line.
            var requestString = url + "\n" + System.Text.Encoding.Default.GetString(form.data);
            Debug.Log("Send form request to " + requestString);

            // Keeps the form's own headers, which carry its content type, and asks for a JSON
            // reply.
            var headers = form.headers;
            headers["Accept"] = "application/json";

            var www = new WWW(url, form.data, headers);
            yield return www;

            if (www.error != null)
            {
                Debug.LogError(www.error);
                callback(null, args);
            }
            else if(www.text == string.Empty)
            {
                Debug.LogError("Null response from server");
                callback(null, args);
            }else
            {
                Debug.Log("Response : " + www.text);

                // Only a true result counts as processed; on false the response is logged and no
                // event is raised.
                if (callback(www.text, args))
                {
                    Debug.Log("DataProcessed from request " + requestString);
                    if (DataProcessedEvent != null)
                        DataProcessedEvent(www.text);
                }
                else
                {
                    Debug.LogError("Unable to process received data : " + www.text);
                }
            }

            // Runs on every path, after the callback has returned.
            www.Dispose();
        }

        /// <summary>
        /// Replaces Clients with the full client list from the server, keyed by clientId, so for a
        /// duplicate id the last row is kept.
        /// </summary>
        private void FetchClients()
        {
            // Null marks the data as pending, so OnDataProcessedEvent cannot count old data toward
            // completion.
            Clients = null;
            
            var form = new WWWForm();
            form.AddField("query-get-clients", 1);

            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<ClientItem>.CreateFromJson(response);
                // Every fetch callback checks the same way: a response that cannot be parsed or
                // carries a server error returns false and leaves the collection null.
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }

                Clients = new Dictionary<int, ClientItem>();
                Debug.Log("Received " + json.rows.Length + " clients");

                foreach (var clientItem in json.rows)
                {
                    Clients[clientItem.clientId] = clientItem;
                }

                return true;

            }));
        }

        /// <summary>
        /// Loads the cities for userId and selects a default City.
        /// </summary>
        private void FetchCity(int userId)
        {
            // Both are reset so OnDataProcessedEvent waits for Cities; if the user has no city,
            // City stays null and the city-independent check applies.
            Cities = null;
            City = null;

            var form = new WWWForm();
            form.AddField("query-get-city", 1);
            form.AddField("userId", userId);

            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<CityItem>.CreateFromJson(response);
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }

                Cities = new Dictionary<int, CityItem>();
                Debug.Log("Received " + json.rows.Length + " cities");

                foreach (var cityItem in json.rows)
                {
                    // Keeps the lowest cityId as default: for rows with ids 7, 3, 5 the loop picks
                    // 7 (City was null), then 3 (7 > 3), and keeps 3 when it reaches 5.
                    if (City == null || City.cityId > cityItem.cityId)
                    {
                        City = cityItem;
                        Debug.Log("Selected default city : " + cityItem);
                    }

                    Cities[cityItem.cityId] = cityItem;
                }

                return true;
            }));
        }

        private void FetchEquipments()
        {
            Equipments = null;
            SortedEquipments = null;

            var form = new WWWForm();
            form.AddField("query-get-equipments", 1);

            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<EquipmentItem>.CreateFromJson(response);
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }

                Equipments = new Dictionary<int, Equipment>();
                SortedEquipments = new Dictionary<string, Dictionary<int, Equipment>>();
                Debug.Log("Received " + json.rows.Length + " equipments");

                foreach (var item in json.rows)
                {
                    // Each row is stored twice, once by id and once under its clientType bucket,
                    // which is created the first time that type appears.
                    Equipments[item.equipmentId] = new Equipment(item);

                    if (!SortedEquipments.ContainsKey(item.clientType))
                    {
                        SortedEquipments[item.clientType] = new Dictionary<int, Equipment>();
                    }

                    SortedEquipments[item.clientType][item.equipmentId] = new Equipment(item);
                }

                return true;

            }));
        }

        /// <summary>
        /// Loads the equipment rows for every client and groups them into lists by clientId.
        /// </summary>
        private void FetchClientsEquipments()
        {
            ClientsEquipments = null;

            var form = new WWWForm();
            form.AddField("query-get-clientsequipments", 1);

            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<ClientEquipmentItem>.CreateFromJson(response);
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }

                ClientsEquipments = new Dictionary<int, List<ClientEquipmentItem>>();
                Debug.Log("Received " + json.rows.Length + " clients equipments");

                foreach (var ce in json.rows)
                {
                    if (!ClientsEquipments.ContainsKey(ce.clientId))
                    {
                        ClientsEquipments[ce.clientId] = new List<ClientEquipmentItem>();
                    }

                    ClientsEquipments[ce.clientId].Add(ce);
                }

                return true;

            }));
        }

        /// <summary>
        /// Loads the equipment already selected in the given city, grouped by clientId.
        /// </summary>
        private void FetchSelectedEquipments(int cityId)
        {
            SelectedEquipments = null;

            var form = new WWWForm();
            form.AddField("query-get-selectedequipments", 1);
            form.AddField("cityId", cityId);
            
            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<SelectedEquipmentItem>.CreateFromJson(response);
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }
                
                SelectedEquipments = new Dictionary<int, List<SelectedEquipmentItem>>();
                Debug.Log("Received " + json.rows.Length + " selected equipments");

                foreach (var ce in json.rows)
                {
                    if (!SelectedEquipments.ContainsKey(ce.clientId))
                    {
                        SelectedEquipments[ce.clientId] = new List<SelectedEquipmentItem>();
                    }

                    SelectedEquipments[ce.clientId].Add(ce);
                }

                return true;

            }));
        }

        /// <summary>
        /// Loads the questions already asked in the given city, grouped by clientId.
        /// </summary>
        private void FetchAskedQuestions(int cityId)
        {
            AskedQuestions = null;

            var form = new WWWForm();
            form.AddField("query-get-askedquestions", 1);
            form.AddField("cityId", cityId);
            
            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<AskedQuestionItem>.CreateFromJson(response);
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }

                AskedQuestions = new Dictionary<int, List<AskedQuestionItem>>();
                Debug.Log("Received " + json.rows.Length + " asked questions");

                foreach (var item in json.rows)
                {
                    if (!AskedQuestions.ContainsKey(item.clientId))
                    {
                        AskedQuestions[item.clientId] = new List<AskedQuestionItem>();
                    }

                    AskedQuestions[item.clientId].Add(item);
                }

                return true;

            }));
        }

        /// <summary>
        /// An agencyId below zero, the default, leaves the agencyId field out of the request.
        /// </summary>
        private void FetchUserCityScores(int agencyId = -1)
        {
            UserCityScores = null;

            var form = new WWWForm();
            form.AddField("query-get-scores", 1);
            if(agencyId >= 0)
                form.AddField("agencyId", agencyId);

            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<UserScoreItem>.CreateFromJson(response);
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }

                UserCityScores = new List<UserScoreItem>();
                Debug.Log("Received " + json.rows.Length + " user scores");

                foreach (var item in json.rows)
                {
                    UserCityScores.Add(item);
                }

                return true;
            }));
        }

        /// <summary>
        /// Loads the agency score list; no completion check in OnDataProcessedEvent reads
        /// AgencyCityScores.
        /// </summary>
        private void FetchAgencyCityScores()
        {
            AgencyCityScores = null;

            var form = new WWWForm();
            form.AddField("query-get-agency-scores", 1);

            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<AgencyScoreItem>.CreateFromJson(response);
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }

                AgencyCityScores = new List<AgencyScoreItem>();
                Debug.Log("Received " + json.rows.Length + " user scores");

                foreach (var item in json.rows)
                {
                    AgencyCityScores.Add(item);
                }

                return true;
            }));
        }

        /// <summary>
        /// Runs after every successful fetch callback, whichever request it came from, and
        /// recomputes completion for each pending batch.
        /// </summary>
        private void OnDataProcessedEvent(string data)
        {
            if (_isFetchAllCityData)
            {
                // Nothing is decided until the city list arrives, because whether a city exists
                // determines which collections must be present.
                if (Cities == null)
                    return;

                if (City != null)
                {
                    // the city dependent data
                    if(SelectedEquipments == null)
                    {
                        FetchSelectedEquipments(City.cityId);
                        FetchAskedQuestions(City.cityId);

                    }else
                    {
                        // With a city, all five collections must be loaded before the batch counts
                        // as complete.
                        IsDataComplete = Clients != null
                                         && SortedEquipments != null
                                         && ClientsEquipments != null
                                         && SelectedEquipments != null
                                         && AskedQuestions != null;
                    }
                }
                else
                {
                    // the city independent data
                    IsDataComplete = Clients != null
                                     && SortedEquipments != null
                                     && ClientsEquipments != null;
                }

                // Clearing the flag stops later responses from recomputing this batch.
                if(IsDataComplete)
                    _isFetchAllCityData= false;
            }

            if (_isFetchBestMiniGameScores)
            {
                // Each pending batch overwrites IsDataComplete in turn, so with several flags set
                // the batch checked last decides the value.
                IsDataComplete = BestMiniGameScores != null;
                if (IsDataComplete)
                    _isFetchBestMiniGameScores = false;
            }

            if (_isFetchAllCityScores)
            {
                IsDataComplete = UserCityScores != null;
                if (IsDataComplete)
                    _isFetchAllCityScores = false;
            }
        }

        public void AddMiniGameScore(int gameId, float score, int reward)
        {
            // Records a score locally under the current Player's identity; the int cast truncates
            // the score, so 12.9 becomes 12, and the score is sent with the next SaveCityProgress.
            var item = new MiniGameScoreItem
            {
                agencyId = Player.Instance.AgencyId,
                agencyName = Player.Instance.AgencyName,
                userId = Player.Instance.Id,
                userName = Player.Instance.Name,
                gameId = gameId,
                score = (int) score,
                reward = reward
            };

            UserMiniGameScores.Add(item);
            IsDirty = true;
        }

        public void FetchAllCityData(int userId)
        {
            // The flag is set before any request starts, so every response of this batch is
            // checked by OnDataProcessedEvent.
            _isFetchAllCityData = true;
            IsDataComplete = false;
            // Reset here because OnDataProcessedEvent uses SelectedEquipments == null to decide
            // whether to start the city-scoped requests.
            SelectedEquipments = null;
            AskedQuestions = null;

            FetchClients();
            FetchEquipments();
            FetchClientsEquipments();
            FetchCity(userId);
        }

        /// <summary>
        /// Starts the score batch; completion needs only UserCityScores, fetched without an agency
        /// filter.
        /// </summary>
        public void FetchAllCityScores()
        {
            _isFetchAllCityScores = true;
            IsDataComplete = false;

            FetchUserCityScores();
        }

        /// <summary>
        /// Requests the best scores for gameId and stores them in BestMiniGameScores, keyed by
        /// gameId.
        /// </summary>
        public void FetchMiniGameScore(int gameId)
        {
            BestMiniGameScores = null;
            IsDataComplete = false;
            _isFetchBestMiniGameScores = true;

            var form = new WWWForm();
            form.AddField("query-get-mgscoresmax", 1);
            form.AddField("gameId", gameId);
            
            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QueryGetResponse<MiniGameScoreItem>.CreateFromJson(response);
                if (json == null)
                {
                    Debug.LogError(response);
                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    return false;
                }

                BestMiniGameScores = new Dictionary<int, MiniGameScoreItem>();
                Debug.Log("Received " + json.rows.Length + " mini game best scores");

                foreach (var item in json.rows)
                {
                    Debug.Log("add " + item);
                    BestMiniGameScores[item.gameId] = item;
                }

                return true;

            }));
        }
        
        public Dictionary<int, Equipment> GetEquipments(string clientType)
        {
            // Throws KeyNotFoundException for a clientType with no equipment, and
            // NullReferenceException while SortedEquipments is null.
            return SortedEquipments[clientType];
        }

        /// <summary>
        /// Creates a city on the server and, on success, sets it up locally as the current City; a
        /// userAvatar of zero or less is left out of the form.
        /// </summary>
        public void PushCity(int userId, string cityName, int userAvatar = 0)
        {
            var form = new WWWForm();
            form.AddField("query-add-city", 1);
            form.AddField("userId", userId);
            form.AddField("cityName", cityName);

            if (userAvatar > 0)
            {
                form.AddField("userAvatar", userAvatar);
            }

            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QuerySetResponse.CreateFromJson(response);

                if (json == null)
                {
                    Debug.LogError(response);
                    if (DataPushedEvent != null)
                        DataPushedEvent(false);

                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    if (DataPushedEvent != null)
                        DataPushedEvent(false);

                    return false;
                }

                Debug.Log("City saved: " + json.numRows + " rows modified");

                // Starts from the remote setting CityCreationFirstCredit (150 if unset), plus
                // CitySponsoredBonusCredit (50 if unset) for a referred player, so 200 by default.
                var creditToAdd = RemoteSettings.GetInt("CityCreationFirstCredit", 150);
                if(Player.Instance.ReferralId > 0)
                    creditToAdd += RemoteSettings.GetInt("CitySponsoredBonusCredit", 50);

                // Builds the local city from the inserted id instead of fetching it again.
                City = new CityItem
                {
                    cityId = json.lastInsertId,
                    cityName = cityName,
                    userId = userId,
                    points = 0,
                    debits = 0,
                    credits = creditToAdd
                };

                // Expects Cities to have been loaded by FetchCity.
                Cities[City.cityId] = City;

                // Empty rather than null collections mark the new city as having no selections or
                // questions yet.
                SelectedEquipments = new Dictionary<int, List<SelectedEquipmentItem>>();
                AskedQuestions = new Dictionary<int, List<AskedQuestionItem>>();

                // Marking the data dirty makes the next SaveCityProgress send this city, credits
                // included.
                IsDirty = true;
                if (DataPushedEvent != null)
                    DataPushedEvent(true);

                // DataPushedEvent(true) has already fired, so a row count of zero only suppresses
                // DataProcessedEvent.
                return json.numRows > 0;
            }));
        }

        /// <summary>
        /// Gathers City, each client's selected equipment, the questions marked asked and every
        /// recorded mini-game score into one JSON payload and sends it.
        /// </summary>
        public void SaveCityProgress()
        {
            if(!IsDirty)
            {
                Debug.Log("Nothing to save...");
                return;
            }

            var data = new CitySaveData
            {
                city = City
            };

            var selectedEquipments = new List<SelectedEquipmentItem>();
            var askedQuestions = new List<AskedQuestionItem>();

            foreach (var client in Client.GetAll())
            {
                selectedEquipments.AddRange(client.SelectedEquipments.Select(selectedEquipment => new SelectedEquipmentItem
                {
                    equipmentId = selectedEquipment.Id,
                    clientId = client.Id
                }));

                askedQuestions.AddRange(client.Questions.Where(question => question.Asked).Select(question => new AskedQuestionItem
                {
                    equipmentId = question.EquipmentId,
                    clientId = question.ClientId
                }));
            }

            data.askedQuestions = askedQuestions.ToArray();
            data.selectedEquipments = selectedEquipments.ToArray();
            data.miniGameScores = UserMiniGameScores.ToArray();

            var jsonData = JsonUtility.ToJson(data);
            Debug.Log("save :\n" + jsonData);

            var form = new WWWForm();
            form.AddField("query-save-city", 1);
            form.AddField("data", jsonData);

            // Cleared before sending, so changes made while the request is pending set it again; a
            // failure restores it so the next call sends the data again.
            IsDirty = false;
            GameManager.Instance.StartCoroutine(SendForm(GameManager.Host + QueryScriptUrl, form, (response, args) =>
            {
                var json = QuerySetResponse.CreateFromJson(response);

                if (json == null)
                {
                    Debug.LogError(response);
                    IsDirty = true;
                    if (DataPushedEvent != null)
                        DataPushedEvent(false);

                    return false;
                }

                if (json.error != null)
                {
                    Debug.LogError(json.error);
                    IsDirty = true;
                    if (DataPushedEvent != null)
                        DataPushedEvent(false);

                    return false;
                }

                Debug.Log("City progress saved: " + json.numRows + " rows modified");
                if (DataPushedEvent != null)
                    DataPushedEvent(true);

                // Success is reported through DataPushedEvent before the row count is checked.
                return json.numRows > 0;
            }));
        }
    }
}
