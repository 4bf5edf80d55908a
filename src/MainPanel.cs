/*
 * Runs the main scan screen. It switches between three modes (card, model and book), and for each
 * one it shows the matching sub-panel, sets the checkmarks on two button rows and plays
 * DragonBones body and expression animations with a start sound. GameManager holds the current
 * mode, and ChangeTypePanel reads that old mode to choose a transition and a cleanup before it
 * records the new mode last. Found builds the card art or the model view once a target is
 * recognised. Download and image-load progress share one 0–100 bar through _alreadyDownload, and
 * while that bar is visible, taps on the character are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DragonBones;
using LitJson;

public class MainPanel : MonoBehaviour {
	private Transform _lowPanel;
	public Transform LowPanel{
		get{ return _lowPanel; }
	}
	private Transform _highPanel;

	private Transform _bookPanel;

	private Transform _cardPanel;

	private Transform _progress;
	private Text _progressText;
	private RectTransform _progressGo;
	private Image _topCardPic;
	private Image _leftCardPic;
	private Image _rightCardPic;
	private Transform _lowButtons;
	private Transform _leftButtons;
	private GameObject _cardMark;
	private GameObject _modelMark;
	private GameObject _bookMark;
	private GameObject _cardPic;
	private GameObject _modelPic;
	public GameObject Mask;
	private Text _connectTxt;
	private Text _connectTxt2;

	private ModelPanel _modelPanel;

	/// <summary>
	/// Rest scales are read here before any tween runs; CardAnim scales relative to them and
	/// StopCardAnim snaps back to them.
	/// </summary>
	private Vector2 _reLeftSize;
	private Vector2 _reRightSize;

	private Text _version;

	/// <summary>
	/// One debounce shared by all six mode buttons; the "buttonSafe" timer clears it after 0.3 s,
	/// or ChangeTypePanel clears it at once when the chosen mode is already current.
	/// </summary>
	private bool _bIsClicked = false;
	/// <summary>
	/// Blocks repeated character taps until a reaction's sound ends or an idle state is entered.
	/// </summary>
	private bool _bAnimIsClicked = false;

	/// <summary>
	/// Each Find returns null for a missing path, so a renamed child makes the chained GetComponent
	/// call throw here.
	/// </summary>
	void Awake(){
		_lowPanel = this.transform.Find ("LowPanel");
		_highPanel = this.transform.Find ("HighPanel");
		_bookPanel = this.transform.Find ("LowPanel/BookScanPanel");
		_cardPanel = this.transform.Find ("LowPanel/CardScanPanel");
		_modelPanel = this.transform.Find ("LowPanel/ModelScanPanel").GetComponent<ModelPanel>();
		_progress = this.transform.Find ("LowPanel/progress");
		_progressText = _progress.Find ("Text").GetComponent<Text> ();
		_progressGo = _progress.Find ("go").GetComponent<RectTransform> ();
		_lowButtons = this.transform.Find ("LowPanel/lowButtons");
		_topCardPic = _cardPanel.Find ("pic/bg/topPic").GetComponent<Image> ();
		_leftCardPic = _cardPanel.Find ("pic/leftPic").GetComponent<Image> ();
		_rightCardPic = _cardPanel.Find ("pic/rightPic").GetComponent<Image> ();
		_reLeftSize = _leftCardPic.transform.localScale;
		_reRightSize = _rightCardPic.transform.localScale;

		_cardMark = _lowButtons.Find ("card/Checkmark").gameObject;
		_modelMark = _lowButtons.Find ("model/Checkmark").gameObject;
		_bookMark = _lowButtons.Find ("book/Checkmark").gameObject;
		_cardPic = _cardPanel.transform.Find ("pic").gameObject;
		_modelPic = _modelPanel.transform.Find ("model").gameObject;
		Mask = _lowPanel.transform.Find ("mask").gameObject;

		_connectTxt = _lowPanel.Find ("animation/toast/talk/Text").GetComponent<Text> ();
		_connectTxt2 = _lowPanel.Find ("animation/toast/rightTalk/Text").GetComponent<Text> ();

		_lowPanel.Find ("version").GetComponent<Text> ().text = "V" + Application.version;

		_lowPanel.Find ("landVersion").GetComponent<Text> ().text = "V" + Application.version;

		_animation = _lowPanel.Find ("animation").gameObject;
		_armature = _lowPanel.Find ("animation/book").GetComponent<UnityArmatureComponent> ();
		_armatureExp = _lowPanel.Find ("animation/expression").GetComponent<UnityArmatureComponent> ();
		// These COMPLETE listeners turn body transitions into looping states and send expressions
		// back to their state after one-shot clips.
		_armature.AddDBEventListener (DragonBones.EventObject.COMPLETE, onAnimationEventHandler);
		_armatureExp.AddDBEventListener (DragonBones.EventObject.COMPLETE, onAnimationEventHandlerForExp);
		// CurAnim starts as None, so the same-state guard lets this call through, starting the
		// idle expression and its 60 s sleep timer.
		ChangeAnim (AnimType.IdleBook);
		_armature.animation.Play ("newAnimation_HB");



		_bIsClicked = false;
		float btSafeTime = 0.3f;
		MyUtils.AddButtonListener (_lowButtons.Find ("card"), () => {
			if (_bIsClicked) {
				return;
			}
			_bIsClicked = true;
			// ChangeTypePanel removes this same "buttonSafe" key when the click changes nothing,
			// which frees the debounce early.
			Timing.Instance.AddTimingEvent ("buttonSafe", btSafeTime, () => _bIsClicked = false);
			ChangeTypePanel (BookInfo.Type.Card);
		});
		MyUtils.AddButtonListener (_lowButtons.Find ("model"), () => {

			if (_bIsClicked) {
				return;
			}
			_bIsClicked = true;
			Timing.Instance.AddTimingEvent ("buttonSafe", btSafeTime,  () => _bIsClicked = false);
			ChangeTypePanel (BookInfo.Type.Model);
		});
		MyUtils.AddButtonListener (_lowButtons.Find ("book"), () => {
			
			if (_bIsClicked) {
				return;
			}
			_bIsClicked = true;
			Timing.Instance.AddTimingEvent ("buttonSafe", btSafeTime, () => _bIsClicked = false);
			ChangeTypePanel (BookInfo.Type.Book);
		});

		// ChangeAnim(Click) may return without playing anything (during a download, in NoWifi or
		// in Read), yet the flag below is still set and stays set until an idle state clears it.
		MyUtils.AddButtonListener (_animation.transform.Find ("Button"), () => {
			
			if (_bAnimIsClicked) {
				return;
			}

			ChangeAnim (AnimType.Click);
			_bAnimIsClicked = true;
		});

		MyUtils.AddButtonListener (_bookPanel.Find ("searchButtons/search"), () => {
			
			// The portrait and landscape search buttons both open the SearchPanel prefab under
			// _highPanel, above the low UI.
			MyUtils.AddChild (Resources.Load<GameObject> ("SearchPanel"), _highPanel.gameObject);
		});
		MyUtils.AddButtonListener (_bookPanel.Find ("searchButtons/landSearch"), () => {
			MyUtils.AddChild(Resources.Load<GameObject>("SearchPanel"), _highPanel.gameObject);
		});

		_leftButtons = this.transform.Find ("LowPanel/leftButtons");
		// Index order is card, book, model, which differs from the lowButtons order;
		// ChangeTypePanel relies on 0 = card, 1 = book, 2 = model.
		_leftMarks[0] = _leftButtons.Find ("card/Checkmark").gameObject;
		_leftMarks[1] = _leftButtons.Find ("book/Checkmark").gameObject;
		_leftMarks [2] = _leftButtons.Find ("model/Checkmark").gameObject;

		MyUtils.AddButtonListener (_leftButtons.Find ("card"), () => {
			if (_bIsClicked) {
				return;
			}

			_bIsClicked = true;
			Timing.Instance.AddTimingEvent ("buttonSafe", btSafeTime, () => _bIsClicked = false);
			ChangeTypePanel (BookInfo.Type.Card);
		});
		MyUtils.AddButtonListener (_leftButtons.Find ("model"), () => {

			if (_bIsClicked) {
				return;
			}

			_bIsClicked = true;
			Timing.Instance.AddTimingEvent ("buttonSafe", btSafeTime, () => _bIsClicked = false);
			ChangeTypePanel (BookInfo.Type.Model);
		});
		MyUtils.AddButtonListener (_leftButtons.Find ("book"), () => {

			if (_bIsClicked) {
				return;
			}

			_bIsClicked = true;
			Timing.Instance.AddTimingEvent ("buttonSafe", btSafeTime, () => _bIsClicked = false);
			ChangeTypePanel (BookInfo.Type.Book);
		});

		// Same index order as _leftMarks: 0 card, 1 book, 2 model.
		_acList [0] = Resources.Load<AudioClip>("Audio/cardStart");
		_acList[1] = Resources.Load<AudioClip>("Audio/readStart");
		_acList[2] = Resources.Load<AudioClip>("Audio/modelStart");
	}
	
	public enum AnimType{
		None,
		IdleBook,
		Read,
		Sleep,
		Next,
		NoWifi,
		IdleCard,
		IdleModel,
		Click,
		Download
	}

	private UnityArmatureComponent _armature;
	private UnityArmatureComponent _armatureExp;
	private GameObject _animation;

	public bool IsWidnows = false;

	public AnimType CurAnim = AnimType.None;

	/// <summary>
	/// ignoreType bypasses the same-state guard so that a state can be replayed. Every call first
	/// cancels pending "Anim" timers, so only the newest idle state's sleep timer survives. Next,
	/// Sleep and Download leave CurAnim unchanged, so it still names the state to return to.
	/// </summary>
	public void ChangeAnim(AnimType anim, bool ignoreType = false){
		if (CurAnim == anim && !ignoreType) {
			return;
		}

		Timing.Instance.RemoveTimingEventsByBelong ("Anim");

		switch (anim) {
		case AnimType.IdleBook:
			_armatureExp.animation.Play ("expression_wsb");
			CurAnim = anim;
			_bAnimIsClicked = false;
			// Adding Time.time makes each key distinct, and the "Anim" group lets the next call
			// cancel it; for example, entering idle at t=10 schedules Sleep at t=70 unless another
			// ChangeAnim runs first.
			Timing.Instance.AddTimingEvent ("sleep_" + Time.time, 60, () => ChangeAnim (AnimType.Sleep),"Anim");
			break;
		case AnimType.IdleCard:
			_armatureExp.animation.Play ("expression_YJ_yd");
			CurAnim = anim;
			_bAnimIsClicked = false;
			Timing.Instance.AddTimingEvent ("sleep_" + Time.time, 60, () => ChangeAnim (AnimType.Sleep), "Anim");
			break;
		case AnimType.IdleModel:
			_armatureExp.animation.Play ("expression_3d_yd");
			CurAnim = anim;
			_bAnimIsClicked = false;
			Timing.Instance.AddTimingEvent ("sleep_" + Time.time, 60, () => ChangeAnim (AnimType.Sleep), "Anim");
			break;
		case AnimType.Read:
			_armatureExp.animation.Play ("expression_ds");
			CurAnim = anim;
			break;
		case AnimType.Next:
			_armatureExp.animation.Play ("expression_fy");
			break;
		case AnimType.NoWifi:
			UnitySingleton<AudioManager>.Instance.PlaySound(Resources.Load<AudioClip>("Audio/noWifi"),null);
			UnitySingleton<AudioManager>.Instance.PlayOtherSound (Resources.Load<AudioClip> ("Audio/anim/duanwang"), null);
			_armatureExp.animation.Play ("expression_dw");
			CurAnim = anim;
			break;
		case AnimType.Click:
			// Taps get no reaction while the progress bar is visible or while offline or reading.
			if (IsDownload ()) {
				return;
			}
			if (CurAnim == AnimType.NoWifi || CurAnim == AnimType.Read ){
				return;
			}

			// The int overload of Random.Range excludes the upper bound, so reaction is 1, 2 or 3.
			// Variant 2 is kept for Book mode only, and other modes get 3 instead.
			int reaction = Random.Range(1, 4);
			if(reaction == 2 && UnitySingleton<GameManager>.Instance.GetCurrentBookType() != BookInfo.Type.Book){
				reaction = 3;
			}
			_armatureExp.animation.Play ("expression_fk" + reaction);
			// The flag is cleared when the sound finishes, not the animation, so the next tap is
			// accepted from that moment.
			UnitySingleton<AudioManager>.Instance.PlaySound (Resources.Load<AudioClip>("Audio/anim/fk" + reaction), () => {
				_bAnimIsClicked = false;
			});
			break;
		case AnimType.Sleep:
			_armatureExp.animation.Play ("expression_sj");
			break;
		case AnimType.Download:
			_armatureExp.animation.Play ("expression_xz");
			break;
		}

	}

	private bool _alreadyDownload = false;

	private GameObject[] _leftMarks = new GameObject[3];
	private AudioClip[] _acList = new AudioClip[3];

	/// <summary>
	/// Branches on CurBookInfo.BookType rather than GetCurrentBookType. Card and model hide the
	/// character and build their view. Book plays the page-flip Next, whose completion moves to
	/// Read through the expression handler. Any other type only clears highlights.
	/// </summary>
	public void Found(string dataId){
		if(UnitySingleton<GameManager>.Instance.CurBookInfo.BookType == BookInfo.Type.Card){
			
			_animation.SetActive (false);
			_cardPic.SetActive (true);
			initCardView (dataId);

		}else if(UnitySingleton<GameManager>.Instance.CurBookInfo.BookType == BookInfo.Type.Model){
			_animation.SetActive (false);
			_modelPic.SetActive (true);
			initModelView (dataId);

		}else if(UnitySingleton<GameManager>.Instance.CurBookInfo.BookType == BookInfo.Type.Book){
			ChangeAnim (MainPanel.AnimType.Next);

		}

		ButtonLighting (BookInfo.Type.None);
	}

	/// <summary>
	/// Each transition clip ends in the looping state of its target: HB for book, YJ for card, 3D
	/// for model. The names are distinct, so at most one branch matches.
	/// </summary>
	private void onAnimationEventHandler(string type, EventObject eventObject)
	{
		if(eventObject.animationState.name == "newAnimation_YJenterHB" || eventObject.animationState.name == "newAnimation_3DenterHB") {
			
			_armature.animation.Play ("newAnimation_HB");
		}if(eventObject.animationState.name == "newAnimation_3DenterYJ" || eventObject.animationState.name == "newAnimation_HBenterYJ") {
			_armature.animation.Play ("newAnimation_YJ");
		}if(eventObject.animationState.name == "newAnimation_YJenter3D" || eventObject.animationState.name == "newAnimation_HBenter3D") {
			_armature.animation.Play ("newAnimation_3D");
		}
	}

	/// <summary>
	/// After a reaction clip, the remembered state is replayed with ignoreType, so an idle state
	/// restarts its 60 s sleep timer; the end of the page flip moves to Read.
	/// </summary>
	private void onAnimationEventHandlerForExp(string type, EventObject eventObject)
	{
		if (eventObject.animationState.name == "expression_fk1" || eventObject.animationState.name == "expression_fk2" || eventObject.animationState.name == "expression_fk3") {
				ChangeAnim (CurAnim, true);
		}
		if(eventObject.animationState.name == "expression_fy"){
			ChangeAnim (AnimType.Read, true);
		}

	}

	/// <summary>
	/// Returns early for None, when IsWidnows is set, or for the current type unless mandatory.
	/// Otherwise it cleans up the outgoing mode, shows the character, stops sounds and clears
	/// highlights, then configures the target. If the old mode is neither of the other two (for
	/// example None, or the same type with mandatory), no transition clip plays.
	/// </summary>
	public void ChangeTypePanel(BookInfo.Type type, bool mandatory = false){

		if (type == BookInfo.Type.None) {
			return;
		}

		if (IsWidnows) {
			return;
		}

		Log.Debug ("play type===>" + type);

		if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == type && !mandatory) {
			Timing.Instance.RemoveTimingEvent ("buttonSafe");
			_bIsClicked = false;
			return;
		}

		// These two checks act on the mode being left: the card tweens are stopped and the model
		// view is cleared.
		if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == BookInfo.Type.Card) {

			_leftCardPic.transform.DOKill ();
			_rightCardPic.transform.DOKill ();
		}
		if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == BookInfo.Type.Model) {

			_modelPanel.Clear ();
		}

		_animation.SetActive (true);

		UnitySingleton<AudioManager>.Instance.StopAllSound();

		ButtonLighting (BookInfo.Type.None);

		if (type == BookInfo.Type.Book) {
			if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == BookInfo.Type.Card) {
				_armature.animation.FadeIn ("newAnimation_YJenterHB",0.2f);
			} else if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == BookInfo.Type.Model) {
				_armature.animation.FadeIn ("newAnimation_3DenterHB",0.2f);
			}

			_bookMark.SetActive (true);
			_modelMark.SetActive (false);
			_cardMark.SetActive (false);

			_leftMarks [1].SetActive (true);
			_leftMarks [0].SetActive (false);
			_leftMarks [2].SetActive (false);

			_bookPanel.gameObject.SetActive (true);
			_cardPanel.gameObject.SetActive (false);
			_modelPanel.gameObject.SetActive (false);
			// Offline, NoWifi is forced even if it is already current, and the start sound is
			// skipped.
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				ChangeAnim(MainPanel.AnimType.NoWifi,true);
			} else {
				UnitySingleton<AudioManager>.Instance.PlaySound(_acList[1],null);
				ChangeAnim (AnimType.IdleBook);

			}
		} else if (type == BookInfo.Type.Card) {
			if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == BookInfo.Type.Book) {
				_armature.animation.FadeIn ("newAnimation_HBenterYJ",0.2f);
			} else if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == BookInfo.Type.Model) {
				_armature.animation.FadeIn("newAnimation_3DenterYJ",0.2f);
			}

			_bookMark.SetActive (false);
			_modelMark.SetActive (false);
			_cardMark.SetActive (true);

			// The card images stay hidden until CardAnim shows them, and the art container stays
			// hidden until Found.
			_leftCardPic.gameObject.SetActive (false);
			_rightCardPic.gameObject.SetActive (false);

			_leftMarks [0].SetActive (true);
			_leftMarks [1].SetActive (false);
			_leftMarks[2].SetActive(false);

			_cardPic.SetActive (false);

			_bookPanel.gameObject.SetActive (false);
			_cardPanel.gameObject.SetActive (true);
			_modelPanel.gameObject.SetActive (false);
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				ChangeAnim(MainPanel.AnimType.NoWifi,true);
			} else {
				UnitySingleton<AudioManager>.Instance.PlaySound(_acList[0],null);
				ChangeAnim (AnimType.IdleCard);

			}
		} else if (type == BookInfo.Type.Model) {
			if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == BookInfo.Type.Book) {
				_armature.animation.FadeIn ("newAnimation_HBenter3D",0.2f);
			} else if (UnitySingleton<GameManager>.Instance.GetCurrentBookType () == BookInfo.Type.Card) {
				_armature.animation.FadeIn ("newAnimation_YJenter3D",0.2f);
			}

			_bookMark.SetActive (false);
			_modelMark.SetActive (true);
			_cardMark.SetActive (false);

			_leftMarks [2].SetActive (true);
			_leftMarks [1].SetActive (false);
			_leftMarks [0].SetActive (false);

			_modelPic.SetActive (false);

			_bookPanel.gameObject.SetActive (false);
			_cardPanel.gameObject.SetActive (false);
			_modelPanel.gameObject.SetActive (true);
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				ChangeAnim(MainPanel.AnimType.NoWifi,true);
			} else {
				UnitySingleton<AudioManager>.Instance.PlaySound(_acList[2],null);
				ChangeAnim (AnimType.IdleModel);

			}
		}

		// This must stay after the branches above, because they read the previous type to pick
		// transition clips.
		UnitySingleton<GameManager>.Instance.ChangeFoundBookType (type);

		// Switching modes hides any visible progress bar, which also ends IsDownload.
		if (_progress.gameObject.activeSelf) {
			_progress.gameObject.SetActive (false);
		}

	}

	/// <summary>
	/// Uses the first ISBN mapped to dataId. Two prefixes are rewritten to other prefixes while the
	/// part after the first underscore is kept, e.g. "2300000000004_x" becomes "2300000000003_x". A
	/// matched ID must contain an underscore, since isbnArr[1] is read.
	/// </summary>
	private void initCardView(string dataId){
		string isbn = UnitySingleton<GameManager>.Instance.CurBookInfo.DataIdToIsbn [dataId][0];

		string[] isbnArr = isbn.Split(new char[]{'_'});

		if(isbnArr[0].Equals("2300000000004")){
			isbn = "2300000000003_"+isbnArr[1];
		}if(isbnArr[0].Equals("2300000000005")){
			isbn = "2300000000002_"+isbnArr[1];
		}

		// Resource paths are "Atlas/d_" + isbn + "_c", "_l" and "_r" for the top, left and right
		// images. Each prefab must exist; the null checks only keep the previous sprite when a
		// prefab's renderer has no sprite.
		Sprite topSprite = Resources.Load<GameObject> ("Atlas/d_" + isbn + "_c").GetComponent<SpriteRenderer> ().sprite;

		if (topSprite != null)
			_topCardPic.sprite = topSprite;

		Sprite leftSprite = Resources.Load<GameObject> ("Atlas/d_" + isbn + "_l").GetComponent<SpriteRenderer> ().sprite;
		if (leftSprite != null)
			_leftCardPic.sprite = leftSprite;

		Sprite rightSprite = Resources.Load<GameObject> ("Atlas/d_" + isbn + "_r").GetComponent<SpriteRenderer> ().sprite;
		if (rightSprite != null)
			_rightCardPic.sprite = rightSprite;

		_bookPanel.gameObject.SetActive (false);
		_cardPanel.gameObject.SetActive (true);
	}

	/// <summary>
	/// Both images start at zero scale. The left grows to 1.4× over 80% of firstLength and settles
	/// over 20%, and only then does the right do the same at 1.2× with SecLength. For example,
	/// firstLength=2 and SecLength=1 give 1.6 s + 0.4 s left, then 0.8 s + 0.2 s right, 3 s in
	/// total. DOKill first stops restarted runs from stacking.
	/// </summary>
	public void CardAnim(float firstLength, float SecLength){
		_leftCardPic.transform.DOKill ();		
		_rightCardPic.transform.DOKill ();
		_leftCardPic.transform.localScale = Vector3.zero;
		_rightCardPic.transform.localScale = Vector3.zero;

		if (!_leftCardPic.gameObject.activeSelf) {
			_leftCardPic.gameObject.SetActive (true);
		}
		if (!_rightCardPic.gameObject.activeSelf) {
			_rightCardPic.gameObject.SetActive (true);
		}

		_leftCardPic.transform.DOScale (_reLeftSize*1.4f, firstLength*0.8f).SetEase(Ease.Linear).OnComplete (() => {
			_leftCardPic.transform.DOScale (_reLeftSize, firstLength*0.2f).SetEase(Ease.Linear).OnComplete (() => {
				_rightCardPic.transform.DOScale (_reRightSize*1.2f, SecLength *0.8f).SetEase(Ease.Linear).OnComplete(() => {
					_rightCardPic.transform.DOScale (_reRightSize,  SecLength*0.2f).SetEase(Ease.Linear);
				});
			});
		});
	}

	/// <summary>
	/// Snaps both images to rest scale, including a right image whose phase had not started yet.
	/// </summary>
	public void StopCardAnim(){
		_leftCardPic.transform.DOKill ();
		_rightCardPic.transform.DOKill ();
		_leftCardPic.transform.localScale = _reLeftSize ;
		_rightCardPic.transform.localScale = _reRightSize ;
	}

	/// <summary>
	/// The first ISBN for dataId is passed straight to ModelPanel.Found.
	/// </summary>
	private void initModelView(string dataId){
		string isbn = UnitySingleton<GameManager>.Instance.CurBookInfo.DataIdToIsbn [dataId][0];

		_modelPanel.Found (isbn);
	}

	public void SetBookFirstImg(Texture texture){
	}
	/// <summary>
	/// Indices 0–2 are book, card, model for one row and 3–5 the same for the other, so typed calls
	/// need at least six entries.
	/// </summary>
	public Image[] ButtonLight;

	/// <summary>
	/// None kills the fades and sets each light to transparent yellow. A type fades its two lights
	/// to full alpha in 0.5 s steps over 6 yoyo loops, giving three pulses in 3 s, then resets the
	/// colour. Lights of other types are not cleared first.
	/// </summary>
	public void ButtonLighting(BookInfo.Type type){
		if (type == BookInfo.Type.None) {
			for (int i = 0; i < ButtonLight.Length; i++) {
				ButtonLight [i].DOKill ();
				ButtonLight[i].color = new  Color (1, 1, 0, 0);
			}
			return;
		}
		if (type == BookInfo.Type.Book) {
			ButtonLight [0].DOFade (1, 0.5f).SetEase (Ease.Linear).SetLoops (6, LoopType.Yoyo).OnComplete(() => {
				ButtonLight [0].color = new  Color (1, 1, 0, 0);
			});
			ButtonLight [3].DOFade (1, 0.5f).SetEase (Ease.Linear).SetLoops (6, LoopType.Yoyo).OnComplete(() => {
				ButtonLight [3].color = new  Color (1, 1, 0, 0);
			});
		}
		if (type == BookInfo.Type.Card) {
			ButtonLight [1].DOFade (1, 0.5f).SetEase (Ease.Linear).SetLoops (6, LoopType.Yoyo).OnComplete(() => {
				ButtonLight [1].color = new  Color (1, 1, 0, 0);
			});
			ButtonLight [4].DOFade (1, 0.5f).SetEase (Ease.Linear).SetLoops (6, LoopType.Yoyo).OnComplete(() => {
				ButtonLight [4].color = new  Color (1, 1, 0, 0);
			});
		}
		if (type == BookInfo.Type.Model) {
			ButtonLight [2].DOFade (1, 0.5f).SetEase (Ease.Linear).SetLoops (6, LoopType.Yoyo).OnComplete(() => {
				ButtonLight [2].color = new Color (1, 1, 0, 0);
			});
			ButtonLight [5].DOFade (1, 0.5f).SetEase (Ease.Linear).SetLoops (6, LoopType.Yoyo).OnComplete(() => {
				ButtonLight [5].color = new  Color (1, 1, 0, 0);
			});
		}

	}



	/// <summary>
	/// Download fills the lower half of the bar: 0.73 gives 73, and integer halving gives 36. The
	/// flag sends the following image-load progress to the upper half.
	/// </summary>
	public void GoDownloadProgress(float progress){
		ShowProgress (Mathf.FloorToInt (progress * 100) / 2);

		_alreadyDownload = true;
	}

	/// <summary>
	/// After a download, 60 maps to 50 + 30 = 80. The flag clears at 100, so a later load without a
	/// download uses the full 0–100 range.
	/// </summary>
	public void GoLoadImgProgress(int progress){
		if (_alreadyDownload) {
			ShowProgress (50 + progress / 2);
			if (progress >= 100) {
				_alreadyDownload = false;
			}
		} else {
			ShowProgress (progress);
		}
	}

	/// <summary>
	/// The first call while hidden shows the bar and plays the Download expression. The width is
	/// 3.5 per percent, so 100% gives 350, and reaching 100 hides the bar again.
	/// </summary>
	public void ShowProgress(int progress){
		if (!_progress.gameObject.activeSelf) {
			_progress.gameObject.SetActive (true);
			ChangeAnim (MainPanel.AnimType.Download);
		}
		_progressText.text = progress + "%";
		_progressGo.sizeDelta = new Vector2 (3.5f*progress, 35);
		if (progress >= 100) {
			_progress.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Null or empty text hides both bubbles. LandscapeLeft uses the right-hand bubble and Portrait
	/// the other; any other orientation changes nothing, leaving the bubbles as they were.
	/// </summary>
	public void ShowConnectText(string txt){

		if (string.IsNullOrEmpty (txt)) {
			_connectTxt.transform.parent.gameObject.SetActive (false);
			_connectTxt2.transform.parent.gameObject.SetActive (false);
			return;
		}

		switch (Screen.orientation) {
		case ScreenOrientation.LandscapeLeft:
			_connectTxt2.text = txt;
			_connectTxt2.transform.parent.gameObject.SetActive (true);
			_connectTxt.transform.parent.gameObject.SetActive (false);
			break;
		case ScreenOrientation.Portrait:
			_connectTxt.text = txt;
			_connectTxt.transform.parent.gameObject.SetActive (true);
			_connectTxt2.transform.parent.gameObject.SetActive (false);
			break;
		}
	}

	/// <summary>
	/// Visibility of the progress bar is the only download state, and ChangeAnim(Click) checks it.
	/// </summary>
	public bool IsDownload(){
		return _progress.gameObject.activeSelf;
	}

	/// <summary>
	/// AR tracking, cloud tracking and sounds are stopped before the QR panel is added above, and
	/// then the low panel is hidden.
	/// </summary>
	public void OpenQRScan(){

		UnitySingleton<EasyARManager>.Instance.StopTrack ();
		UnitySingleton<GameManager>.Instance.CloudTarget.PauseTrack ();
		UnitySingleton<AudioManager>.Instance.StopAllSound ();

		MyUtils.AddChild(Resources.Load<GameObject>("QRScanPanel"),_highPanel.gameObject);
		_lowPanel.gameObject.SetActive (false);
		Debug.Log ("open qr scaen panel");
	}
}
