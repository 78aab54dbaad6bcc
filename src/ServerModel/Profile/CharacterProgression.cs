using System;

namespace ServerModel.Profile
{
    /// <summary>
    /// A character the player owns and its upgrade levels, stored in the profile. A new entry
    /// starts from the character's default stats.
    /// </summary>
    public class CharacterProgression : ICharacterProgression
    {
        public string avatarName;

        public CharacterData.CharacterType type;

        public int magnet { get; set; }

        public int shield { get; set; }

        public int potionEnchanter { get; set; }

        public int scoreBoost { get; set; }

        public int scoreMultiplier { get; set; }

        public int monsterLifetime { get; set; }

        /// <summary>
        /// Used by the profile serializer.
        /// </summary>
        public CharacterProgression()
        {
        }

        public CharacterProgression(CharacterData iCharacterData)
        {
            avatarName = iCharacterData.characterName;
            type = iCharacterData.type;

            DefaultStats lStats = iCharacterData.defaultStats;
            magnet = lStats.magnet;
            shield = lStats.shield;
            potionEnchanter = lStats.potionEnchanter;
            scoreBoost = lStats.scoreBoost;
            scoreMultiplier = lStats.scoreMultiplier;
            monsterLifetime = lStats.lifeTime;
        }

        /// <summary>
        /// Raises the given stat by one level; prices and level limits are checked by the shop
        /// before this is called.
        /// </summary>
        public void IncrementBoost(CharacterWindowUI.BoostType iBoostType)
        {
            switch (iBoostType)
            {
                case CharacterWindowUI.BoostType.Magnet:
                    magnet++;
                    break;
                case CharacterWindowUI.BoostType.Shield:
                    shield++;
                    break;
                case CharacterWindowUI.BoostType.PotionEnchanter:
                    potionEnchanter++;
                    break;
                case CharacterWindowUI.BoostType.ScoreMultiplier:
                    scoreMultiplier++;
                    break;
                case CharacterWindowUI.BoostType.ScoreBoost:
                    scoreBoost++;
                    break;
                case CharacterWindowUI.BoostType.MonsterLifetime:
                    monsterLifetime++;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
