/*
 * Sends the player's monsters onto the lane: CreateMonster spawns the card's monster at startNode
 * with the card table's life, attack and speed, each grown by level times its growth as the team
 * screen shows them, its quality counting as that many more levels.
 */
using System.Collections.Generic;
using Core.Utilities;
using TowerDefense.Agents;
using UnityEngine;

namespace TowerDefense.Level
{
    public class MonsterManager : Singleton<MonsterManager>
    {
        public Transform startNode;

        public Agent CreateMonster(int cardId, int quality)
        {
            Dictionary<string, object> row = TableDataMgr.Ins.cardList[cardId];
            int typeId = (int)row["type_id"];
            Card card = DataMgr.instance.GetCard(typeId);
            int grow = (card == null ? 0 : card.lv) + quality;
            // The monster's model is the one of the card's tier, as on the board.
            int tier = card == null ? 0 : Mathf.Max(0, System.Array.IndexOf(card.cardIds, cardId));
            string[] models = (string[])TableDataMgr.Ins.monsters[typeId]["model"];

            GameObject go = Instantiate(Resources.Load<GameObject>("Monsters/Soldier/Prefabs/" + models[tier]), startNode.position, Quaternion.identity);
            go.name = "monster" + cardId;
            if (go.GetComponent<Collider>() == null) go.AddComponent<BoxCollider>();
            Agent agent = go.GetComponent<Agent>();
            if (agent == null) agent = go.AddComponent<Agent>();
            agent.configuration.alignmentProvider = Singleton<LevelManager>.instance.monsterAlignment;
            agent.configuration.SetMaxHealth((int)row["life"] + (int)row["life_grow"] * grow);
            agent.attack = (int)row["attack"] + (int)row["attack_grow"] * grow;
            agent.speed = float.Parse(row["speed"].ToString());
            Debug.Log("monster " + cardId + " (quality " + quality + ") enters the lane");
            return agent;
        }
    }
}
