/*
 * The events that EventCenter carries between the screens; global, beside EventCenter.
 */
public enum EventType
{
    dayPass,
    dayPassEnd,
    updateCoin,
    coinAndDiamoned,
    backGroundMusic,
    cardRed,
    equipRed,
    strongEquip,
    pointEquip,
    closeMonsterInfo,
    shangZhenMonster,
    lvUpSuccess,
    breakStarSuccess,
    teamToFight,
    getItem,
    shopToLottery,
    lotteryToShop,
}
