/*
 * Sends the player's monsters onto the lane: CreateMonster spawns the card's monster at startNode
 * with the card table's life, attack and speed, life and attack grown by the card's level.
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
            int grow = card == null ? 0 : card.lv - 1;

            GameObject go = new GameObject("monster" + cardId);
            go.transform.position = startNode.position;
            go.AddComponent<BoxCollider>();
            Agent agent = go.AddComponent<Agent>();
            agent.configuration.alignmentProvider = Singleton<LevelManager>.instance.monsterAlignment;
            agent.configuration.SetMaxHealth((int)row["life"] + (int)row["life_grow"] * grow);
            agent.attack = (int)row["attack"] + (int)row["attack_grow"] * grow;
            agent.speed = float.Parse(row["speed"].ToString());
            Debug.Log("monster " + cardId + " (quality " + quality + ") enters the lane");
            return agent;
        }
    }
}
