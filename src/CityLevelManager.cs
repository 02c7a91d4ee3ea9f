/*
 * Switches between three groups of scene objects. LoadLevel records the requested level in
 * CurrentLevel, deactivates the other two groups, then activates the requested one.
 */
using System;
using UnityEngine;

namespace Assets.Scripts
{
    public class CityLevelManager : MonoBehaviour
    {
        public GameObject[] Level1GameObjects;
        public GameObject[] Level2GameObjects;
        public GameObject[] Level3GameObjects;

        public int CurrentLevel;

        private void Awake()
        {
        }

        private void Start()
        {
        }

        private void Update()
        {
        }

        public void LoadLevel(int level)
        {
            // A request for the level already recorded returns without touching any object. If
            // CurrentLevel is left at its default of 0, the first call with 1, 2 or 3 always
            // applies.
            if (level == CurrentLevel)
            {
                Debug.Log("Level " + level + " already loaded, do nothing");
                return;
            }

            CurrentLevel = level;
            Debug.Log("Load level " + level);

            // Deactivation runs before activation in each branch, so an object listed in two
            // groups ends up active if it belongs to the requested level.
            if (level == 1)
            {
                foreach (GameObject o in Level2GameObjects)
                {
                    o.SetActive(false);
                }

                foreach (GameObject o in Level3GameObjects)
                {
                    o.SetActive(false);
                }

                foreach (GameObject o in Level1GameObjects)
                {
                    o.SetActive(true);
                }
            }
            else if (level == 2)
            {
                foreach (GameObject o in Level1GameObjects)
                {
                    o.SetActive(false);
                }

                foreach (GameObject o in Level3GameObjects)
                {
                    o.SetActive(false);
                }

                foreach (GameObject o in Level2GameObjects)
                {
                    o.SetActive(true);
                }
            }
            else if (level == 3)
            {
                foreach (GameObject o in Level1GameObjects)
                {
                    o.SetActive(false);
                }

                foreach (GameObject o in Level2GameObjects)
                {
                    o.SetActive(false);
                }

                foreach (GameObject o in Level3GameObjects)
                {
                    o.SetActive(true);
                }
            }
            else
            {
                // Only 1, 2 and 3 are accepted; for example, 0 or 4 throws.
                throw new ArgumentException("Unknown level " + level);
            }
        }
    }
}
