/*
 * Runs a three-slot carousel of banners built from a BannerMasterVO array: a current slot plus one
 * neighbour on each side, which are rotated and refilled as the user swipes or a timer advances.
 * Callers pass the masters to SetBannerMastersVO, then call SetBannerButtons to fill the slots,
 * build the indicator dots and create the auto-slide coroutine, and then call Open to attach touch
 * handling and start that coroutine. Swipe handlers drag m_bannerParent, and on release
 * SlideBanner either snaps back or finishes a one-width move through iTween, whose by-name
 * callbacks swap the slot roles and recycle the outgoing slot. Releases that travel less than 10
 * units count as taps and go to the callback given to SetOnclickBanner.
 */
using Core;
using Game.Common;
using Game.VO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game.Assets;

namespace Game.View.HomeParts {
    public class BannerController : MyMonoBehaviour, IPointerUpHandler, IPointerDownHandler {
        /// <summary>
        /// Width of one banner slot, in the same units as touch x and m_bannerParent's x; it is the
        /// drag limit, the full-slide step and, times three, the jump used to recycle a slot.
        /// </summary>
        private const float m_bannerWidth = 184.0f;
        [SerializeField] private RectMask2D m_rectMask2D;
        [SerializeField] private RectTransform m_bannerParent;
        [SerializeField] private BannerItem m_preBanner;
        [SerializeField] private BannerItem m_currentBanner;
        [SerializeField] private BannerItem m_nextBanner;
        [SerializeField] private GameObject m_bannerCounter;
        [SerializeField] private GameObject m_count;
        [SerializeField] private Sprite m_bannerSelectImage;
        [SerializeField] private Sprite m_bannerNotSelectImage;
        /// <summary>
        /// Slot order is current, next, pre, so SetBannerImages puts master 0 in the current slot,
        /// master 1 in next and master 2 in pre.
        /// </summary>
        private BannerItem[] m_bannerList = new BannerItem[3];
        private GameObject[] m_bannerCounterList;
        private Action<BannerMasterVO> m_onClickBanner;

        private BannerMasterVO[] m_bannerMasters;
        private TouchListener m_swipeListener;
        /// <summary>
        /// Created by SetBannerButtons only when there are two or more masters, and recreated after
        /// each swipe end because SwipeBegin stops the running one.
        /// </summary>
        private IEnumerator m_autoSlideCoroutine;
        private float m_swipeStartPos = 0f;
        private float m_swipeEndPos = 0f;
        /// <summary>
        /// m_prePos and m_nowPos are consecutive touch x samples; their difference is how far
        /// SwipeMove drags the parent for one move event.
        /// </summary>
        private float m_nowPos = 0;
        private float m_prePos = 0;
        /// <summary>
        /// True from a swipe that begins inside the mask until the swipe settles; AutoSlide leaves
        /// its loop when it sees this flag before a wait.
        /// </summary>
        private bool m_isBannerSwiping = false;
        /// <summary>
        /// Set when the release moves on to a neighbouring banner rather than snapping back; the
        /// iTween start and complete handlers read it to decide whether to swap and recycle slots.
        /// </summary>
        private bool m_isBannerSlide = false;
        /// <summary>
        /// Set once the drag reaches a full banner width, so SlideBanner switches slots straight
        /// away without animating.
        /// </summary>
        private bool m_isFullSlide = false;
        /// <summary>
        /// Parent x captured at swipe start; SwipeMove pins the parent to this value plus or minus
        /// m_bannerWidth once the drag reaches a full width.
        /// </summary>
        private float m_bannerParentPositionX = 0f;

        /// <summary>
        /// The values serve as signs: AnimationBanner multiplies by (int)direction, so left moves
        /// m_bannerParent toward smaller x.
        /// </summary>
        private enum Direction {
            right = 1,
            left = -1,
        }

        public void Awake() {
            // The array holds the serialized slot objects; the m_currentBanner, m_nextBanner and
            // m_preBanner references are rotated later, but every slot keeps this click wiring.
            m_bannerList = new BannerItem[3] { m_currentBanner, m_nextBanner, m_preBanner };

            foreach(var banner in m_bannerList) {
                banner.SetOnClickBanner(OnClickBanner);
            }
        }

        public void SetOnclickBanner(Action<BannerMasterVO> callback) {
            m_onClickBanner = callback;
        }

        /// <summary>
        /// Handles a slot's click: it disables touch, settles any pending drag through SlideBanner
        /// when there are several banners, and forwards the banner to the external callback only
        /// when the pointer is less than 10 units from where the swipe began.
        /// </summary>
        private void OnClickBanner(BannerMasterVO banner) {
            if(m_swipeListener != null) {
                m_swipeListener.DisabledTouch();
            }

            if(m_bannerMasters.Length != 1) {
                SlideBanner();
            }

            m_isBannerSwiping = false;

            var distance = Math.Abs(m_swipeStartPos - m_nowPos);
            // 移動距離が短い場合はbannerのタップ
            if(distance < 10) {
                SafePerform(m_onClickBanner, banner);
            }
        }

        /*===============================================================================

            バナーボタンを設定する

        ===============================================================================*/

        public void SetBannerMastersVO(BannerMasterVO[] bannerArray) {
            m_bannerMasters = bannerArray;
        }

        /// <summary>
        /// Returns early without masters. With one master only the current slot is filled and the
        /// side slots are hidden; with more, ChangeBannerImages fills the side slots and the
        /// auto-slide coroutine is created but not started until Open.
        /// </summary>
        public void SetBannerButtons() {
            if(m_bannerMasters == null || m_bannerMasters.Length == 0) {
                return;
            }

            SetBannerImages(m_bannerList, m_bannerMasters);
            GenerateBannerCounter();
            ReplaceBannerSelectImage(m_currentBanner);

            if(m_bannerMasters.Length > 1) {
                ChangeBannerImages();
                m_autoSlideCoroutine = AutoSlide();
            }
        }

        /// <summary>
        /// Must come after SetBannerButtons, because StartAutoSlide starts the coroutine that
        /// method stored. One banner gets tap-only listening; several get swipe listening plus auto
        /// slide.
        /// </summary>
        public void Open() {
            if(m_bannerMasters == null || m_bannerMasters.Length == 0) {
                return;
            }

            if(m_bannerMasters.Length == 1) {
                AddTouchListener();
            } else {
                AddSwipeListener();
                StartAutoSlide();
            }
        }

        private void SetBannerImages(BannerItem[] bannerList, BannerMasterVO[] bannerMasters) {
            if(bannerMasters.Length == 0) {
                return;
            }

            // Only the first three masters are placed, and each slot records the master index it
            // shows; with two or more masters ChangeBannerImages then overwrites the side slots.
            for(int i = 0; i < bannerMasters.Length; i++) {
                if(i < 3) {
                    SetBannerIcon(bannerList[i], bannerMasters[i]);
                    bannerList[i].SetImageNumber(i);
                }
            }

            // バナーの数が1の場合は横の元バナー画像をなくす
            if(bannerMasters.Length == 1) {
                m_preBanner.gameObject.SetActive(false);
                m_nextBanner.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Loads the side slots with the neighbours of the current banner, wrapping at both ends.
        /// With 4 masters and current 0, pre shows 3 and next shows 1; with current 3, pre shows 2
        /// and next shows 0.
        /// </summary>
        private void ChangeBannerImages() {
            var isFirstBanner = m_currentBanner.GetImageNumber() == 0;
            var isLastBanner = m_currentBanner.GetImageNumber() == m_bannerMasters.Length - 1;
            var lastIndex = m_bannerMasters.Length - 1;
            var nextIndex = m_currentBanner.GetImageNumber() + 1;
            var preIndex = m_currentBanner.GetImageNumber() - 1;

            m_preBanner.GetWWWImage().Invisible();
            m_nextBanner.GetWWWImage().Invisible();

            // With exactly two masters both side slots show the other banner: for current 0, pre
            // gets the last index 1 and next gets 1 as well.
            if(isFirstBanner) {
                //前のバナーが最後のバナーをさす
                SetBannerIcon(m_preBanner, m_bannerMasters[lastIndex]);
                m_preBanner.SetImageNumber(lastIndex);
                //次のバナーが二番目のバナーを指す
                SetBannerIcon(m_nextBanner, m_bannerMasters[nextIndex]);
                m_nextBanner.SetImageNumber(nextIndex);
            } else if(isLastBanner) {
                //前のバナーが最後の一つ前のバナーを指す
                SetBannerIcon(m_preBanner, m_bannerMasters[preIndex]);
                m_preBanner.SetImageNumber(preIndex);
                //次のバナーが最初のバナーを指す
                SetBannerIcon(m_nextBanner, m_bannerMasters[0]);
                m_nextBanner.SetImageNumber(0);
            } else {
                // 前のバナー
                SetBannerIcon(m_preBanner, m_bannerMasters[preIndex]);
                m_preBanner.SetImageNumber(preIndex);

                // 次のバナー
                SetBannerIcon(m_nextBanner, m_bannerMasters[nextIndex]);
                m_nextBanner.SetImageNumber(nextIndex);
            }

            // Indexes m_bannerCounterList by each slot's image number, so the dots from
            // GenerateBannerCounter must already exist.
            ReplaceBannerSelectedImage();

            m_preBanner.GetComponent<Image>().enabled = true;
            m_nextBanner.GetComponent<Image>().enabled = true;
        }

        /*===============================================================================

            バナーの下にある丸いやつ的なやつを生成する処理

        ===============================================================================*/

        private void GenerateBannerCounter() {
            //カウンターの横幅分
            var width = 144.0f;

            // If the dot prefab cannot be loaded, no dot list is created and the method returns.
            var prefab = GetPrefab("Prefab/HomeUI/BannerCounter");

            if(prefab == null) {
                return;
            }

            m_bannerCounterList = new GameObject[m_bannerMasters.Length];

            //カウンターの数だけ生成
            for(int i = 0; i < m_bannerMasters.Length; i++) {
                // Each dot is shifted by 144 / (count + 1) * (i + 1) from its parent, which spaces
                // the dots evenly; with 3 masters the offsets are 36, 72 and 108.
                var prefabBannerCounter = UnityEngine.Object.Instantiate(prefab) as GameObject;
                m_bannerCounterList[i] = prefabBannerCounter;
                SetParent(prefabBannerCounter, m_bannerCounter, false);

                //カウンターの数で均一に割るのとシーン上の配置を調整
                prefabBannerCounter.transform.Translate(new Vector2(width / (m_bannerMasters.Length + 1) * (i + 1), 0));
            }
        }

        /*===============================================================================

            SetBannerImages()の後に呼んでください

        ===============================================================================*/

        //画像を差し替えるのはここに書く
        private void ReplaceBannerSelectedImage() {
            // Only the dots shown by the three slots are rewritten: the current one gets the
            // selected sprite and the side ones the unselected sprite. With four or more masters,
            // dots not shown by any slot keep whatever sprite they had.
            m_bannerCounterList[m_preBanner.GetImageNumber()].GetComponent<Image>().sprite = m_bannerNotSelectImage;
            m_bannerCounterList[m_currentBanner.GetImageNumber()].GetComponent<Image>().sprite = m_bannerSelectImage;
            m_bannerCounterList[m_nextBanner.GetImageNumber()].GetComponent<Image>().sprite = m_bannerNotSelectImage;
        }

        private void ReplaceBannerSelectImage(BannerItem banner) {
            if(banner == null) {
                return;
            }

            if(m_bannerCounterList == null) {
                return;
            }

            if(m_bannerCounterList.Length > banner.GetImageNumber() + 1) {
                return;
            }

            var image = GetComponent<Image>(m_bannerCounterList[banner.GetImageNumber()]);
            SetSprite(image, m_bannerSelectImage);
        }

        /// <summary>
        /// Does nothing if either argument is null; otherwise the slot's image starts loading from
        /// the master's URL and the slot keeps the master for its click callback.
        /// </summary>
        private void SetBannerIcon(BannerItem banner, BannerMasterVO vo) {
            if(banner != null && vo != null) {
                banner.GetWWWImage().SetImageUrl(vo.GetImageUrl());
                banner.SetBannerMasterVO(vo);
            }
        }

        private void SetBannerSprite(BannerItem banner, Sprite sprite) {
            if(banner != null && sprite != null) {
                banner.GetComponent<Image>().sprite = sprite;
            }
        }

        /// <summary>
        /// Single-banner mode. Only one listener is ever built, because an existing m_swipeListener
        /// makes both this method and AddSwipeListener return. These handlers record positions but
        /// never slide.
        /// </summary>
        private void AddTouchListener() {
            if(m_swipeListener != null) {
                return;
            }

            m_swipeListener = TouchListener.Build("BannerControllerTouchListener");

            if(m_swipeListener == null) {
                return;
            }

            m_swipeListener.UseWorldPoint();
            m_swipeListener.SetTouchBegan = TouchBegin;
            m_swipeListener.SetTouchMoved = TouchMoved;
            m_swipeListener.SetTouchEnded = TouchEnd;
        }

        private void TouchBegin(Vector2 pos) {
            // The start is recorded only for touches inside the mask, so a touch that begins
            // elsewhere leaves the previous start in place.
            if(IsSquareInside(pos, true)) {
                m_swipeStartPos = pos.x;
                m_nowPos = pos.x;
            }
        }

        private void TouchMoved(Vector2 pos) {
            m_nowPos = pos.x;
            m_swipeEndPos = pos.x;
        }

        private void TouchEnd(Vector2 pos) {
            if(IsSquareInside(pos)) {
                m_nowPos = pos.x;
                m_swipeEndPos = pos.x;

                var distance = Math.Abs(m_swipeStartPos - m_swipeEndPos);

                if(distance < 10) {
                }
            }
        }

        /// <summary>
        /// Shares m_swipeListener with AddTouchListener, so whichever runs first decides which
        /// handlers are attached.
        /// </summary>
        private void AddSwipeListener() {
            if(m_swipeListener != null) {
                return;
            }

            m_swipeListener = TouchListener.Build("BannerControllerTouchListener");

            if(m_swipeListener == null) {
                return;
            }

            m_swipeListener.UseWorldPoint();
            m_swipeListener.SetTouchBegan = SwipeBegin;
            m_swipeListener.SetTouchMoved = SwipeMove;
            m_swipeListener.SetTouchEnded = SwipeEnd;
            m_swipeListener.SetTouchCanceled = SwipeCancel;
        }

        private void SwipeBegin(Vector2 pos) {
            // A swipe counts only if it starts inside the mask. It stops the auto-slide coroutine
            // so the timer cannot move the banners mid-drag, and snapshots the parent's x for
            // later pinning.
            if(IsSquareInside(pos, true)) {
                m_isBannerSwiping = true;
                m_bannerParentPositionX = m_bannerParent.position.x;
                m_swipeStartPos = m_swipeEndPos = pos.x;
                m_nowPos = pos.x;

                if(m_autoSlideCoroutine != null) {
                    StopCoroutine(m_autoSlideCoroutine);
                }
            } else {
                m_isBannerSwiping = false;
            }
        }

        /// <summary>
        /// Under one banner width from the start, the parent follows the finger by the difference
        /// between successive samples. At or past one width it is pinned at the start x plus or
        /// minus m_bannerWidth and the swipe is marked full. Example: start 100, samples 150 then
        /// 300; the first sample moves the parent by +50, the second has distance 200 ≥ 184, so the
        /// parent is pinned and m_swipeEndPos becomes 100 + 184 = 284.
        /// </summary>
        private void SwipeMove(Vector2 pos) {

            if(m_bannerMasters == null) {
                return;
            }

            if(m_bannerMasters.Length == 1) {
                m_swipeEndPos = m_swipeStartPos;
                return;
            }

            var distance = pos.x - m_swipeStartPos;

            if(m_isBannerSwiping) {
                if(Math.Abs(distance) < m_bannerWidth) {
                    m_prePos = m_nowPos;
                    m_nowPos = pos.x;
                    m_swipeEndPos = m_nowPos;

                    var shift = new Vector3(m_nowPos - m_prePos, 0, 0);
                    m_bannerParent.Translate(shift);
                    m_isFullSlide = false;
                } else {
                    //Slideが一つ分以上に達した場合はFullSlideモードに入る
                    var restrictPosition = new Vector3(m_bannerParent.position.x < m_bannerParentPositionX ?
                                                       m_bannerParentPositionX - m_bannerWidth :
                                                       m_bannerParentPositionX + m_bannerWidth,
                                                       m_bannerParent.position.y, 0);

                    m_bannerParent.position = restrictPosition;
                    m_swipeEndPos = m_swipeStartPos > m_swipeEndPos ? m_swipeStartPos - m_bannerWidth : m_swipeStartPos + m_bannerWidth;
                    m_nowPos = m_swipeEndPos;
                    m_isFullSlide = true;
                }
            }
        }

        /// <summary>
        /// Does nothing unless a swipe began inside the mask. Under one width the release point
        /// becomes the end; at or beyond it the pinned value from SwipeMove is kept, so SlideBanner
        /// sees exactly m_bannerWidth together with m_isFullSlide. A new auto-slide coroutine is
        /// created because SwipeBegin stopped the old one.
        /// </summary>
        private void SwipeEnd(Vector2 pos) {
            Debug.Log("swipe end");

            if(m_bannerMasters == null) {
                return;
            }

            //スワイプ開始orスワイプの終了位置座標を差のした絶対値を求める
            var distance = Math.Abs(m_swipeStartPos - pos.x);

            if(!m_isBannerSwiping) {
                return;
            }

            //スワイプ終了位置のを補正
            if(distance < m_bannerWidth) {
                m_swipeEndPos = pos.x;
            }

            if(m_bannerMasters.Length != 1) {
                SlideBanner();
                m_isBannerSwiping = false;
                m_isFullSlide = false;

                m_autoSlideCoroutine = AutoSlide();
                StartCoroutine(m_autoSlideCoroutine);
            }
        }

        private void SwipeCancel(Vector2 pos) {
            // A canceled swipe settles like one that ended where it was canceled.
            SwipeEnd(pos);
            // Cleared again because SwipeEnd can return before clearing it, for example when there
            // are no masters.
            m_isBannerSwiping = false;
        }

        /// <summary>
        /// A release within 10 units of the swipe start is treated as a tap on the current slot,
        /// which reaches OnClickBanner above through that slot's callback.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData) {
            Debug.Log(gameObject.name);
            var distance = Math.Abs(m_swipeStartPos - m_nowPos);
            // 移動距離が短い場合はbannerのタップ
            if(distance < 10) {
                m_currentBanner.OnClickBanner();
            }
        }

        public void OnPointerDown(PointerEventData eventData) {

        }

        /*===============================================================================

            バナーのスライド

        ===============================================================================*/

        /// <summary>
        /// バナースライドをさせる
        /// </summary>
        /// <param name="direction">バナーをスワイプ方向と逆向きに引数を入れる(スワイプ方向:左 => バナー方向:右)</param>
        /// <param name="distance">バナーの強制移動の距離</param>
        /// <param name="isFullSlide">フルスワイプの場合はtrueにしてください</param>
        private void SlideBanner(Direction direction, float distance = m_bannerWidth, bool isFullSlide = false) {
            // Touch stays disabled until the move is finished: right away for a full slide,
            // otherwise in OnCompleteAnimationBanner.
            m_swipeListener.DisabledTouch(); //スワイプをしないように入力を禁止する

            // SwipeMove has already pinned the parent a full width away, so the slots are swapped,
            // refilled and recycled without any animation.
            if(isFullSlide) {
                m_isBannerSlide = true;
                SwitchingBanner(direction);
                ChangeBannerImages();
                TranslateBanner(direction);
                m_swipeListener.EnabledTouch();
                return;
            }

            // Under 80 units the banner snaps back; from 80 on the move completes. Example: a
            // 50-unit left drag goes to BackSlideBanner, which animates right by 50; a 120-unit
            // left drag animates left by the remaining 64.
            if(distance < 80f) {
                m_isBannerSlide = false;
                BackSlideBanner(direction, distance);
            } else {
                m_isBannerSlide = true;
                AnimationBanner(direction, distance);
            }
        }

        //スワイプを離された時のバナーの横移動の挙動
        private void SlideBanner() {
            //スワイプの終了位置が開始位置より左にあった場合は左にスライドさせる
            var distance = Math.Abs(m_swipeStartPos - m_swipeEndPos);

            // A release with no movement leaves the slots and the parent unchanged.
            if(distance == 0) {
                return;
            }

            // The direction follows the finger: an end to the left of the start gives
            // Direction.left.
            if(m_swipeStartPos > m_swipeEndPos) {
                SlideBanner(Direction.left, distance, m_isFullSlide);
            } else if(m_swipeStartPos < m_swipeEndPos) {
                SlideBanner(Direction.right, distance, m_isFullSlide);
            }
        }

        private void AnimationBanner(Direction direction, float distance) {
            // The target x is the current x plus sign × (184 − distance), the part of a width not
            // yet covered. A distance equal to m_bannerWidth is set to 0, so a timer slide of 184
            // moves a full 184 instead of nothing.
            if(distance == m_bannerWidth) {
                distance = 0;
            }

            // iTween calls the three handlers below by method name on this gameObject and passes
            // the direction; renaming them would stop them being called.
            Hashtable hash = iTween.Hash("x", m_bannerParent.transform.position.x + (int)direction * (m_bannerWidth - distance),
                                         "time", 0.5,
                                         "onstart", "OnStartAnimationBanner",
                                         "onstarttarget", gameObject,
                                         "onstartparams", direction,
                                         "onupdate", "UpdateAnimationBanner",
                                         "onupdatetarget", gameObject,
                                         "onupdateparams", direction,
                                         "oncomplete", "OnCompleteAnimationBanner",
                                         "oncompleteparams", direction,
                                         "oncompletetarget", gameObject
                                        );

            iTween.MoveTo(m_bannerParent.gameObject, hash);
        }

        void OnStartAnimationBanner(Direction dir) {

            // Slot roles are swapped at the start only when the move completes; a snap-back keeps
            // the slots as they are.
            if(m_isBannerSlide) {
                SwitchingBanner(dir);
            }
        }

        void UpdateAnimationBanner(Direction dir) {
            // Re-marks the dots on every animation frame, using the slots as already swapped.
            ReplaceBannerSelectedImage();
        }

        void OnCompleteAnimationBanner(Direction dir) {

            // Side slots are refilled in both cases, the outgoing slot is recycled only when the
            // move completes, and then the touch disabled by SlideBanner is enabled again.
            ChangeBannerImages();

            if(m_isBannerSlide) {
                TranslateBanner(dir);
            }

            m_swipeListener.EnabledTouch();
        }

        private void BackSlideBanner(Direction direction, float distance) {
            if(distance == 0) {
                return;
            }

            // Animates against the drag by m_bannerWidth − distance, which AnimationBanner turns
            // back into the dragged distance, so the parent returns to where the drag began.
            if(direction == Direction.left) {
                AnimationBanner(Direction.right, m_bannerWidth - distance);
            } else if(direction == Direction.right) {
                AnimationBanner(Direction.left, m_bannerWidth - distance);
            }
        }

        //引数は「バナーの方向」を入れてください『スワイプ方向と逆向き』です
        private void SwitchingBanner(Direction dir) {
            // Rotates the three slot references. For left, next becomes current and the old pre
            // becomes next; for right, pre becomes current and the old next becomes pre. The slot
            // given the new side role has its image hidden until ChangeBannerImages assigns it a
            // master.
            BannerItem tmp = null;

            switch(dir) {
                case Direction.left:
                    tmp = m_preBanner;
                    m_preBanner = m_currentBanner;
                    m_currentBanner = m_nextBanner;
                    m_nextBanner = tmp;

                    m_nextBanner.GetWWWImage().Invisible();

                    break;

                case Direction.right:
                    tmp = m_preBanner;
                    m_preBanner = m_nextBanner;
                    m_nextBanner = m_currentBanner;
                    m_currentBanner = tmp;

                    m_preBanner.GetWWWImage().Invisible();

                    break;
            }
        }

        //もともといた位置に戻す処理 これを呼ぶときは必ずSwitchingBanner()と組みで使う
        private void TranslateBanner(Direction dir) {
            // Moves the recycled slot three banner widths (552 units) toward its new side,
            // deferred through WaitOneFrame, so the jump happens after the swap rather than in the
            // same call.
            switch(dir) {
                case Direction.left:
                    WaitOneFrame(() => m_nextBanner.transform.Translate(new Vector3(m_bannerWidth * 3, 0, 0)));
                    break;

                case Direction.right:
                    WaitOneFrame(() => m_preBanner.transform.Translate(new Vector3(-m_bannerWidth * 3, 0, 0)));
                    break;
            }
        }

        private bool IsSquareInside(Vector2 touchPos, bool isBegin = false) {
            // A touch must begin inside the mask's canvas rect. Later points also pass up to one
            // rect width to its left. Example: with a rect spanning x 0 to 300, a point at −100
            // fails as a beginning but passes otherwise, because −100 + 300 = 200 lies inside.
            var rect = m_rectMask2D.canvasRect;

            if(rect.Contains(touchPos)) {
                return true;
            }

            //if not begining of swipe, continual detection.
            if(!isBegin) {
                if(rect.Contains(new Vector2(touchPos.x + rect.width, touchPos.y)))
                    return true;
            }

            return false;
        }

        private IEnumerator AutoSlide() {
            // Every 4 seconds it advances one full width in Direction.left, which counts as a
            // completed move since 184 ≥ 80. The swiping flag is checked only before each wait, so
            // a slide already waiting is prevented by the StopCoroutine in SwipeBegin.
            while(true) {
                if(m_isBannerSwiping) {
                    break;
                }

                yield return new WaitForSeconds(4.0f);
                SlideBanner(Direction.left, m_bannerWidth);
            }
        }

        private void StartAutoSlide() {
            // Starts the coroutine stored by SetBannerButtons; with no masters or a single one no
            // coroutine exists, so it returns first.
            if(m_bannerMasters == null) {
                return;
            }

            if(m_bannerMasters.Length == 1) {
                return;
            }

            StartCoroutine(m_autoSlideCoroutine);
        }
    }
}
