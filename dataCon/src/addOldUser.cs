/*
 * Wraps a list of oldUser values. Copying the struct copies only the reference, so both copies
 * share one list.
 */
using System.Collections.Generic;
namespace dataCon 
{
    public struct addOldUser 
    {
        List<oldUser> _oldUsers;
        public List<oldUser> oldUsers { get => _oldUsers; set => _oldUsers = value; }
    }
}
