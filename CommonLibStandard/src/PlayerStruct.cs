/*
 * A mutable value type holding a player's name, site and key, filled by the constructor or set one
 * at a time.
 */
namespace CommonLibStandard
{
    public struct PlayerStruct
    {
        public PlayerStruct(string playerName, string site, string key)
        {
            PlayerName = playerName;
            Site = site;
            Key = key;
        }

        public string PlayerName { get; set; }
        public string Site { get; set; }
        public string Key { get; set; }
    }
}
