/*
 * Runs one level's battle. On Start it builds the level's enemy towers under the object tagged
 * tower from the tower table, and it raises levelFailed (the enemy side has lost) once, when the
 * last of them is removed. IsLast and GetNextId answer for the level this battle is for (taken
 * when the scene starts, as clearing it moves DataMgr on); GoToNextLevel loads DataMgr's level.
 */
using System;
using System.Collections.Generic;
using Core.Health;
using Core.Utilities;
using TowerDefense.Affectors;
using TowerDefense.Targetting;
using TowerDefense.Towers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TowerDefense.Level
{
    public class LevelManager : Singleton<LevelManager>
    {
        public event Action levelFailed;

        public SimpleAlignment monsterAlignment;
        public SimpleAlignment towerAlignment;

        readonly List<Tower> m_Towers = new List<Tower>();
        bool m_Failed;
        int m_Level;

        protected override void Awake()
        {
            base.Awake();
            m_Level = DataMgr.instance.level;
            monsterAlignment = ScriptableObject.CreateInstance<SimpleAlignment>();
            towerAlignment = ScriptableObject.CreateInstance<SimpleAlignment>();
            monsterAlignment.opponents.Add(towerAlignment);
            towerAlignment.opponents.Add(monsterAlignment);
        }

        protected virtual void Start()
        {
            GameObject[] holders = GameObject.FindGameObjectsWithTag("tower");
            if (holders.Length == 0)
            {
                return;
            }
            foreach (var row in TableDataMgr.Ins.towers.Values)
            {
                if ((int)row["level"] == m_Level)
                {
                    BuildTower(row, holders[0].transform);
                }
            }
        }

        /// <summary>
        /// type 1 shoots (a shot of attack damage every 1 / rate s), type 2 poisons the monsters in
        /// its range (attack damage rate times a second, lasting duration s after they leave), type 3
        /// shoots poison shots.
        /// </summary>
        Tower BuildTower(Dictionary<string, object> row, Transform parent)
        {
            var go = new GameObject("tower" + row["id"]);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3((float)row["x"], 0, 0);
            var tower = go.AddComponent<Tower>();
            tower.configuration.alignmentProvider = towerAlignment;
            tower.configuration.SetMaxHealth((int)row["life"]);

            var gun = new GameObject("attack");
            gun.transform.SetParent(go.transform, false);
            var targetter = gun.AddComponent<Targetter>();
            targetter.effectRadius = (float)row["range"];
            if ((int)row["type"] == 2)
            {
                var poison = gun.AddComponent<PoisonAffector>();
                poison.towerTargetter = targetter;
                poison.poisonFactor = (int)row["attack"];
                poison.poisonRate = (float)row["rate"];
                poison.duration = (float)row["duration"];
            }
            else
            {
                var attack = gun.AddComponent<AttackAffector>();
                attack.towerTargetter = targetter;
                attack.damage = (int)row["attack"];
                attack.fireRate = (float)row["rate"];
                attack.projectile = Resources.Load<GameObject>((int)row["type"] == 3 ? "Towers/poisonShot" : "Towers/shot");
            }
            m_Towers.Add(tower);
            tower.removed += OnTowerRemoved;
            return tower;
        }

        void OnTowerRemoved(DamageableBehaviour tower)
        {
            m_Towers.Remove((Tower)tower);
            if (m_Towers.Count == 0 && !m_Failed)
            {
                m_Failed = true;
                levelFailed?.Invoke();
            }
        }

        public bool IsLast()
        {
            return !TableDataMgr.Ins.maps.ContainsKey(GetNextId());
        }

        public int GetNextId()
        {
            return m_Level + 1;
        }

        /// <summary>Loads the scene of the level DataMgr now holds.</summary>
        public void GoToNextLevel()
        {
            string sceneName = (string)TableDataMgr.Ins.maps[DataMgr.instance.level]["scene_name"];
            SceneManager.LoadScene(sceneName);
        }
    }
}
