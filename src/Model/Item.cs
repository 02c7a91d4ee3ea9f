/*
 * Plain data classes for a city-management game model: clients, equipment, their question/reply
 * pairs, cities and player, agency and mini-game scores. All but QuestionItem are marked
 * [Serializable], so Unity's JsonUtility can fill or write their public fields by name.
 * CitySaveData nests a city with arrays of selected equipment, asked questions and mini-game
 * scores into one saveable record. The ToString overrides start with base.ToString(), the type's
 * full name, and then add a few key fields for logging.
 */
using System;

namespace Assets.Scripts.Model
{
    /// <summary>
    /// Unlike the other classes, this one carries no [Serializable] attribute and exposes
    /// PascalCase fields.
    /// </summary>
    public class QuestionItem
    {
        public string Question;
        public string Reply;
        /// <summary>
        /// Marks whether this question has already been put to the client.
        /// </summary>
        public bool IsAsked;
    }

    [Serializable]
    public class ClientItem
    {
        public int clientId;
        public string clientName;
        public string clientDescription;
        public string clientType;
        public string clientJob;
        /// <summary>
        /// An integer index, not an image reference.
        /// </summary>
        public int clientAvatar;

        public override string ToString()
        {
            return base.ToString() + " (Id=" + this.clientId + ", name=" + this.clientName + " )";
        }
    }

    [Serializable]
    public class ClientEquipmentItem
    {
        public int clientId;
        public int equipmentId;
        public string question;
        public string reply;

        public override string ToString()
        {
            // Extraits des 10 premieres questions/reponses
            string extract = (question != null && question.Length > 10) ? question.Substring(0, 10) : question;
            return base.ToString() + " (" + this.clientId + " > " + this.equipmentId + " : " + extract + "... )";
        }
    }

    [Serializable]
    public class CityItem
    {
        public int cityId;
        public string cityName;
        public int userId;
        public int points;
        public int debits;
        public int credits;

        public override string ToString()
        {
            // With credits 50, debits 20 and points 7, this yields "(name [ +50/-20$, 7pts ])"
            // after the type name.
            return base.ToString() + " (" + this.cityName + " [ +" + this.credits + "/-" + this.debits + "$, " + this.points + "pts ])";
        }
    }

    [Serializable]
    public class EquipmentItem
    {
        public int equipmentId;
        public string equipmentName;
        public string equipmentDescription;
        public string equipmentTypeName;
        public string clientType;

        public override string ToString()
        {
            return base.ToString() + " (Id=" + this.equipmentId + ", name=" + this.equipmentName + " )";
        }
    }

    /// <summary>
    /// Links a client to an equipment by id pair only.
    /// </summary>
    [Serializable]
    public class SelectedEquipmentItem
    {
        public int clientId;
        public int equipmentId;

        public override string ToString()
        {
            return base.ToString() + " (client=" + this.clientId + ", equipment=" + this.equipmentId + " )";
        }
    }

    [Serializable]
    public class AskedQuestionItem
    {
        public int clientId;
        public int equipmentId;

        public override string ToString()
        {
            return base.ToString() + " (client=" + this.clientId + ", equipment=" + this.equipmentId + " )";
        }
    }

    /// <summary>
    /// One city's saveable state; an empty array and a null array both mean no entries.
    /// </summary>
    [Serializable]
    public class CitySaveData
    {
        public CityItem city;
        public SelectedEquipmentItem[] selectedEquipments;
        public AskedQuestionItem[] askedQuestions;
        public MiniGameScoreItem[] miniGameScores;
    }

    [Serializable]
    public class UserScoreItem
    {
        public string userName;
        public string cityName;
        public int userId;
        public int agencyId;
        public int cityId;
        public int score;
    }

    [Serializable]
    public class AgencyScoreItem
    {
        public string agencyName;
        public int agencyId;
        public int score;
    }

    [Serializable]
    public class MiniGameScoreItem
    {
        public string userName;
        public string agencyName;
        public int userId;
        public int gameId;
        public int agencyId;
        public int score;
        public int reward;

        public override string ToString()
        {
            return base.ToString() + " (gameId=" + this.gameId + ", score=" + this.score + " )";
        }
    }
}
