/*
 * Popup that lists comeback login rewards by day and highlights today's. After SetReward and
 * SetOpenReceivedCallback, Open plays the opening animation, builds the title and initialises each
 * item with the reward for its 1-based day. OnTap waits until today's item has finished its effect
 * animation, then fires the callback once.
 */
using Game.Common;
using Game.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Game.View.HomeParts {
    public class ComebackLoginBonus : BasePopup {
        [SerializeField] private Text m_title;
        [SerializeField] private ComebackLoginBonusItem[] m_bonusItems;

        private SpecialLoginBonusVO m_reward;
        private ComebackLoginBonusItem m_currentRewardItem;
        private Callback m_openReceivedCallback;
        /// <summary>
        /// Indexed by login count; index 0 is never a valid day and holds string.Empty.
        /// </summary>
        private static readonly string[] m_daylyStr = new string[]{ string.Empty , "DAILYBONUS_2_1NICHIME",
                                                                                   "DAILYBONUS_3_2KAME",
                                                                                   "DAILYBONUS_4_3KAME",
                                                                                   "DAILYBONUS_5_4KAME",
                                                                                   "DAILYBONUS_6_5KAME",
                                                                                   "DAILYBONUS_7_6KAME",
                                                                                   "DAILYBONUS_8_7KAME"};

        public static GameObject Build() {
            return BasePopup.Build("Prefab/Common/Window/LoginBonus/ComebackBonus", new Param(true, false, false));
        }

        public void SetReward(SpecialLoginBonusVO reward) {
            m_reward = reward;
        }

        public void SetOpenReceivedCallback(Callback callback) {
            m_openReceivedCallback = callback;
        }

        /// <summary>
        /// The title is the localized comeback label, a space, and the localized day text for the
        /// current login count.
        /// </summary>
        public static string GetTitleString(SpecialLoginBonusVO vo) {
            string title = Core.Utils.GetLocalizationString("DAILYBONUS_25_KAMUBAKKUBONASU");
            title += " ";
            title += Core.Utils.GetLocalizationString(GetDailyStr(vo.GetCurrentLoginCount()));
            return title;
        }

        public void Open() {
            PlayOpenAnimation();
            SetText(m_title, GetTitleString(m_reward)); 

            // Items are matched to days from 1 in array order, so the first item shows day 1 and
            // the item whose day equals the current login count becomes m_currentRewardItem.
            int index = 1;

            foreach(var item in m_bonusItems) {
                SpecialLoginBonusVO.Reward reward = m_reward.GetReward(index);
                item.Init(reward);

                if(m_reward.GetCurrentLoginCount() == index) {
                    m_currentRewardItem = item;
                }

                index++;
            }
        }

        public void OnTap() {
            if(m_openReceivedCallback == null) {
                return;
            }

            // Taps are ignored while today's item is still animating; if no item matched the
            // current day, the first tap goes straight through.
            if(m_currentRewardItem != null && !m_currentRewardItem.IsAnimationFinished ) {
                return;
            }

            m_openReceivedCallback();
            // Cleared after use so that further taps cannot fire the callback again.
            m_openReceivedCallback = null;
        }

        public static string GetDailyStr(int day) {
            // Counts outside 0 to 7 give string.Empty.
            if(day < 0 || day >= m_daylyStr.Length) {
                return string.Empty;
            }
            return m_daylyStr[day];
        }
    }
}
