/*
 * Lists thirty-four codes, numbered implicitly from zero in declaration order.
 */
namespace dataCon 
{
    public enum op 
    { 
        /// <summary>
        /// Inserting or reordering a member renumbers every later one. For example, login is 0 and
        /// userDie is 33.
        /// </summary>
        login, move, addSelf, addOldUser, newUser, addBoom, spBoomEmf, subEmHp,
        mapChange, ready, begin, canBegin, userCanBegin, counting, start, end,
        endCounting, tuser, running, fire, userExit, mainUserExit, addEm, delEm,
        subEm, addWar, delWar, colWar, boomEff, spHurt, spUdMp,
        boomHas, spUdPp, userDie
    };
}
