/*
 * Renders one day of the comeback bonus. It picks one of three layouts by which of coin and gem
 * are positive, fills the matching texts, marks missed days and shows the day's state. Today's
 * item chains two effect animations and then reports IsAnimationFinished; earlier received days
 * get the check mark at once; unreceived days have both effects off.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.Common;
using Game.VO;

namespace Game.View.HomeParts {
    public class ComebackLoginBonusItem : MyMonoBehaviour {
        [SerializeField] private GameObject m_moneyAndGem;
        [SerializeField] private GameObject m_moneyOnly;
        [SerializeField] private GameObject m_gemOnly;
        [SerializeField] private GameObject m_effect1;
        [SerializeField] private GameObject m_effect2;
        [SerializeField] private Text m_coinText_MoneyAndGem;
        [SerializeField] private Text m_gemText_MoneyAndGem;
        [SerializeField] private Text m_coinText_MoneyOnly;
        [SerializeField] private Text m_gemText_GemOnly;
        [SerializeField] private GameObject m_checkMark;
        [SerializeField] private GameObject m_attempt;

        /// <summary>
        /// Only set true for the item whose day equals the current login count; every other item
        /// stays false after Init.
        /// </summary>
        private bool m_isAnimationFinished;

        public bool IsAnimationFinished {
            get { return m_isAnimationFinished; }
        }

        public void Init(SpecialLoginBonusVO.Reward reward) {
            Init(reward.loginCount, reward.coin, reward.gem, reward.received, reward.currentLoginCount);
        }

        public void Init(int loginCount,int coin, int gem, bool received, int currentLoginCount) {
            m_isAnimationFinished = false;

            //コインとジェムの値に何か値が入っていたら表示する
            SetActive(m_moneyAndGem, IsMoneyAndGem(coin,gem));
            // At most one of the three layouts is active; with coin and gem both 0 none is.
            SetActive(m_moneyOnly, IsMoneyOnly(coin, gem));
            SetActive(m_gemOnly, IsGemOnly(coin, gem));
            // Marks a past day that was never received: with loginCount 2, currentLoginCount 4 and
            // received false the mark shows, while day 4 itself does not get it.
            var isAttempt = !received && loginCount < currentLoginCount;
            SetAttempt(isAttempt);
            // With both amounts 0 the getters still return the money-only coin text and the
            // gem-only gem text, so those hidden texts receive 0.
            var coinText = GetCoinText(coin, gem);

            if(coinText != null) {
                SetText(coinText, coin);
            }

            var gemText = GetGemText(coin, gem);

            if(gemText != null) {
                SetText(gemText, gem);
            }

            SetTitle(loginCount);

            //ログインの合計にあっているかの判定をしいれる
            if(loginCount == currentLoginCount) {
                // The current day takes precedence over received: effect1 plays to its end, is
                // replaced by effect2, and only after effect2 ends does the finished flag turn
                // true.
                SetActive(m_effect1, true);

                WaitForFinishAnimator(GetComponent<Animator>(m_effect1), () => {
                    SetActive(m_effect1, false);
                    SetActive(m_effect2, true);

                    WaitForFinishAnimator(GetComponent<Animator>(m_effect2), () => {
                        m_isAnimationFinished = true;
                    });
                });

                return;
            }

            // Unreceived days other than today show no effect and no check mark.
            if(!received) {
                SetActive(m_effect1, false);
                SetActive(m_effect2, false);
                return;
            }

            SkipCheckMarkAnimation();
        }

        private void SetTitle(int day) {
        }

        private void SetAttempt(bool isAttempt) {
            if(m_attempt == null) {
				return;
			}

            SetActive(m_attempt, isAttempt);
        }

        public void SkipCheckMarkAnimation() {
            if(m_checkMark == null) {
                return;
            }

            // The check mark is reparented under this item and shown immediately instead of being
            // animated.
            m_checkMark.transform.SetParent(transform);
            SetActive(m_checkMark, true);
        }

        private Text GetCoinText(int coin, int gem) {

            // Returns null only for gem-only rewards; GetGemText mirrors this for money-only
            // rewards.
            if(IsGemOnly(coin, gem)) {
                return null;
            }

            if(IsMoneyAndGem(coin, gem)) {
                return m_coinText_MoneyAndGem;
            }

            return m_coinText_MoneyOnly;
        }

        private Text GetGemText(int coin, int gem) {

            if(IsMoneyOnly(coin, gem)) {
                return null;
            }

            if(IsMoneyAndGem(coin, gem)) {
                return m_gemText_MoneyAndGem;
            }

            return m_gemText_GemOnly;
        }

        private bool IsMoneyAndGem(int coin, int gem) {
            // Zero and negative amounts both count as absent, so a negative amount matches none of
            // the three cases.
            return coin > 0 && gem > 0;
        }

        private bool IsMoneyOnly(int coin, int gem) {
            return coin > 0 && gem == 0;
        }

        private bool IsGemOnly(int coin, int gem) {
            return coin == 0 && gem > 0;
        }

    }
}
