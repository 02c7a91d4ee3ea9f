/*
 * Holds the signed-in player's identity and exposes coins and points as views over
 * Database.Instance.City, so reading them needs a loaded city and changing them sets
 * Database.IsDirty and raises a change event. Points start as the sum of client satisfactions once
 * game data is ready, then follow each client's satisfaction changes. Crossing a third of
 * MaximumPoints, or reaching it, sends analytics events. Avatar sprites are registered by index
 * and looked up with an optional fallback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace Assets.Scripts.Model
{
    public class Player
    {
        private static Player _instance;

        public int Id = -1;
        public int Avatar;
        public int AgencyId;
        public int ReferralId;
        public int NumSponsored;
        public string Name = "Unnamed";
        public string Email;

        public string AgencyName;
        public string ReferralCode;
        public string TokenCode;

        private readonly Dictionary<int, Sprite> _avatarSprites;

        public Player()
        {
             _avatarSprites = new Dictionary<int, Sprite>();

            // If game data is not ready yet, initialization waits for GameManager.DataReadyEvent.
            if (GameManager.IsReady)
            {
                Initialize();
            }
            else
            {
                GameManager.DataReadyEvent += Initialize;
            }
        }

        public static Player Instance
        {
            get
            {
                return _instance ?? (_instance = new Player());
            }
        }

        public static void Destroy()
        {
            _instance = null;
        }

        public delegate void CoinsChangeAction(int oldValue, int newValue);
        public delegate void PointsChangeAction(int oldValue, int newValue);

        public int CityId
        {
            get { return Database.Instance.City.cityId; }
        }

        public string CityName
        {
            get { return Database.Instance.City.cityName; }
        }

        public int Coins
        {
            // Coins are credits minus debits; the setter puts the difference on one side, so going
            // from 100 to 70 adds 30 to debits and going from 70 to 100 adds 30 to credits, and
            // neither total decreases here.
            get { return Database.Instance.City.credits - Database.Instance.City.debits; }
            set
            {
                if (value == Coins)
                    return;

                var previousValue = Coins;
                var delta = value - previousValue;

                if (delta > 0)
                {
                    Database.Instance.City.credits += delta;
                    Debug.Log("Credit " + delta + " coins");
                }
                else
                {
                    Database.Instance.City.debits -= delta;
                    Debug.Log("Debit " + delta + " coins");
                }

                Database.Instance.IsDirty = true;

                if (CoinsChangeEvent != null)
                    CoinsChangeEvent(previousValue, value);
            }
        }

        public event CoinsChangeAction CoinsChangeEvent;

        public int Points
        {
            get { return Database.Instance.City.points; }
            set
            {
                if (Database.Instance.City.points == value)
                    return;

                var previousValue = Database.Instance.City.points;
                // The level is taken before and after the change, so the analytics step fires only
                // when a third boundary is crossed and reports the level that was left.
                var previousLevel = GetLevelToLoad();

                Database.Instance.City.points = value;
                Database.Instance.IsDirty = true;

                Debug.Log("Points " + previousValue + " > " + value);

                if (PointsChangeEvent != null)
                    PointsChangeEvent(previousValue, value);

                var level = GetLevelToLoad();
                if (previousLevel != level)
                {
                    AnalyticsEvent.AchievementStep(previousLevel, "CityProgress",
                        new Dictionary<string, object>
                        {
                            {"UserId", Id},
                            {"UserName", Name},
                            {"AgencyName", AgencyName},
                            {"CityId", CityId},
                            {"CityName", CityName},
                        }
                    );
                }

                // Fires on every change that leaves Points at or above the maximum, not only on
                // the first.
                if (Points >= MaximumPoints)
                {
                    AnalyticsEvent.AchievementUnlocked("CityProgress",
                        new Dictionary<string, object>
                        {
                            {"UserId", Id},
                            {"UserName", Name},
                            {"AgencyName", AgencyName},
                            {"CityId", CityId},
                            {"CityName", CityName},
                        }
                    );
                }
            }
        }

        public event PointsChangeAction PointsChangeEvent;

        public int MaximumPoints { get; private set; }
        
        private void Initialize()
        {
            // MaximumPoints is added to and never reset, so each run increases it; assigning
            // Points goes through the setter, which raises events and marks the database dirty.
            var points = 0;
            foreach (var client in Client.GetAll())
            {
                MaximumPoints += client.SatisfactionMax;
                points += client.Satisfaction;
                client.SatisfactionChangeEvent += OnClientSatisfactionChangeEvent;
            }

            Points = points;
        }

        private void OnClientSatisfactionChangeEvent(int oldValue, int newValue)
        {
            Points += newValue - oldValue;
        }

        public void AddAvatarSprite(int index, Sprite sprite)
        {
            _avatarSprites[index] = sprite;
        }

        public Sprite GetAvatarSprite(Sprite defaultSprite = null)
        {
            return GetAvatarSprite(Avatar, defaultSprite);
        }

        public Sprite GetAvatarSprite(int index, Sprite defaultSprite = null)
        {
            if(_avatarSprites.ContainsKey(index))
                return _avatarSprites[index];

            // Unity's bool conversion treats a null or destroyed sprite as false, so an
            // unregistered index with no usable fallback throws.
            if(!defaultSprite)
                throw new System.Exception("No player sprite found at index " + index);

            Debug.LogWarning("No player sprite found at index " + index);
            return defaultSprite;
        }

        public int GetLevelToLoad()
        {
            // Maps Points / MaximumPoints to thirds using float division: with a maximum of 90, 20
            // gives 1, 45 gives 2 and 80 gives 3.
            var rate = Points / (1f * MaximumPoints);

            if (rate < 1f / 3f)
                return 1;

            if (rate < 2f / 3f)
                return 2;

            return 3;
        }
    }
}
