using System.Collections.Generic;
using AlreNor.Hub;
using AlreNor.Hub.Rank;
using AlreNor.Services.MetaGame.CrossPromotion;
using AlreNor.Services.MetaGame.HubApps;
using AlreNor.Template;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
	// The SDK's scenes: the hub (portrait and landscape), the template scene and the cross-promotion medias; and what the
	// main scene holds of them.
	public static partial class SceneBuilder
	{
		public const string HubScene = "AlreNorHUB";
		public const string HubLandscapeScene = "AlreNorHUBLandscape";
		public const string TemplateScene = "Template";
		public const string CrossPromotionScene = "CrossPromoMediasPrefabScene";

		static void RegisterHubScenes()
		{
			SceneManager.Register(HubScene, () => BuildHubScene(false));
			SceneManager.Register(HubLandscapeScene, () => BuildHubScene(true));
			SceneManager.Register(TemplateScene, BuildTemplateScene);
			SceneManager.Register(CrossPromotionScene, BuildCrossPromotionScene);
		}

		// The main menu's hub button (the portrait hub, as set), the end screen's cross-promotion banner, and the
		// cross-promotion manager that preloads the video of the cross-promotion medias.
		static void HubAndCrossPromotion(GameObject mainMenu, UIManager uiManager)
		{
			GameObject hub = Child(mainMenu, "Hub");
			HubAccessBehaviour access = hub.AddComponent<HubAccessBehaviour>();
			Set(access, "Portrait.sceneName", HubScene);
			Set(access, "Landscape.sceneName", HubLandscapeScene);
			Set(access, "_choosenHub", HUB_CHOOSED.PORTRAIT);
			hub.AddComponent<Button>().onClick.AddPersistentListener(access.ClickOnButton);

			Promotion<CrossPromotionBanner>(uiManager.crossPromoObj, CROSSPROMOTION_TYPE.HUB_FEATURE);

			GameObject managerObject = Root("CrossPromotionManager");
			CrossPromotionManager manager = managerObject.AddComponent<CrossPromotionManager>();
			manager.PreloadTypes = new List<CROSSPROMOTION_TYPE> { CROSSPROMOTION_TYPE.VIDEO_404_434 };
			manager.texture = new RenderTexture();
			managerObject.SetActive(true);
		}

		// The hub: the scene controller at the root with its animator, the scene's own camera (removed when the hub opens
		// over a game), and the canvas: the loader video, the header, the footer's tabs and the pages (apps, ranks, login,
		// profile). The page controller is off until the scene controller starts it.
		public static void BuildHubScene(bool landscape)
		{
			GameObject templates = EngineHost.CreatePrefab("HubTemplates");
			GameObject root = Root(landscape ? "HubLandscape" : "HubPortrait");
			SceneController scene = root.AddComponent<SceneController>();
			Camera camera = Child(root, "HubCamera").AddComponent<Camera>();
			GameObject canvas = Child(root, "HubCanvas");
			Canvas canvasComponent = canvas.AddComponent<Canvas>();
			canvas.AddComponent<RectTransform>().sizeDelta = landscape ? new Vector2(1920f, 1080f) : new Vector2(1080f, 1920f);
			HubPageController controller = canvas.AddComponent<HubPageController>();
			controller.enabled = false;
			GameObject loader = Child(canvas, "Loader");
			Label(loader, "LoaderText", "Loading");
			Set(scene, "SceneCamera", camera);
			Set(scene, "canvases", new[] { canvasComponent });
			Set(scene, "anim", root.AddComponent<Animator>());
			Set(scene, "loaderPlayer", loader.AddComponent<VideoPlayer>());
			Set(scene, "hubPageContoller", controller);
			Set(controller, "Controller", scene);
			Set(controller, "Loader", loader);

			// The header of the home pages; the login and profile pages show the back button instead.
			HubHeader header = new HubHeader();
			header.MainBack = Child(canvas, "MainBack");
			Button(header.MainBack, "CloseHub", controller.Close);
			header.ProfileIcon = Button(canvas, "ProfileIcon", () => controller.SwitchPage(2)).gameObject;
			header.ProfileBack = Button(canvas, "Back", controller.Close).gameObject;
			header.ProfileBack.SetActive(false);
			header.Footer = Child(canvas, "Footer");
			HUBButton appsTab = Tab(header.Footer, "AppsTab", () => controller.SwitchPage(0));
			HUBButton ranksTab = Tab(header.Footer, "RanksTab", () => controller.SwitchPage(1));

			List<AbstractPage> pages = new List<AbstractPage>
			{
				AppsPage(canvas, templates),
				RankPage(canvas, templates),
				LoginPage(canvas, header),
				ProfilePage(canvas, header)
			};
			foreach (AbstractPage page in pages)
			{
				Set(page, "Loader", loader);
				page.gameObject.SetActive(page == pages[0]);
			}
			Set(controller, "pages", pages);
			Set(controller, "buttons", new List<HUBButton> { appsTab, ranksTab });
			root.SetActive(true);
		}

		// What the login and profile pages hide and show.
		class HubHeader
		{
			public GameObject MainBack;
			public GameObject ProfileIcon;
			public GameObject ProfileBack;
			public GameObject Footer;

			public void SetOn(AbstractPage page)
			{
				Set(page, "MainBack", MainBack);
				Set(page, "ProfileIcon", ProfileIcon);
				Set(page, "ProfileBack", ProfileBack);
				Set(page, "Footer", Footer);
			}
		}

		// A tab: its button and icon tinted, and its title, by whether it is the chosen one.
		static HUBButton Tab(GameObject parent, string name, UnityAction onClick)
		{
			Button button = Button(parent, name, onClick);
			HUBButton tab = button.gameObject.AddComponent<HUBButton>();
			Set(tab, "button", button.gameObject.AddComponent<Image>());
			Set(tab, "icon", Child(button.gameObject, name + "Icon").AddComponent<Image>());
			Set(tab, "text", UIText(button.gameObject, name + "Title", name.Replace("Tab", "")));
			Set(tab, "ButtonSelect", Color.white);
			Set(tab, "ButtonUnSelect", new Color(0.8f, 0.8f, 0.8f));
			Set(tab, "IconSelect", new Color(0.2f, 0.4f, 0.8f));
			Set(tab, "IconUnSelect", Color.gray);
			return tab;
		}

		// The home page: the featured app, then the studio's other apps in a grid, shown once the feature is loaded.
		static AppsPage AppsPage(GameObject canvas, GameObject templates)
		{
			GameObject page = Child(canvas, "AppsPage");
			AppsPage apps = page.AddComponent<AppsPage>();
			GameObject feature = Child(page, "Featured");
			Label(feature, "FeaturedTitle", "Featured");
			HUBFeatureImage featureImage = Promotion<HUBFeatureImage>(Child(page, "FeatureImage"), CROSSPROMOTION_TYPE.HUB_FEATURE);
			Set(featureImage, "FeatureField", feature);
			GameObject container = Child(page, "AppContainer");
			container.SetActive(false);
			GameObject list = Child(container, "AppList");
			RectTransform listRect = list.AddComponent<RectTransform>();
			list.AddComponent<GridLayoutGroup>();

			GameObject line = Child(templates, "AppLine");
			AppLineBehaviour appLine = line.AddComponent<AppLineBehaviour>();
			Set(appLine, "Icon", line.AddComponent<Image>());
			Set(appLine, "AppName", UIText(line, "AppName"));
			Set(appLine, "Button", line.AddComponent<Button>());

			Set(apps, "AppIconPrefab", appLine);
			Set(apps, "AppList", listRect);
			Set(apps, "AppContainer", container);
			Set(apps, "FeatureImage", featureImage);
			return apps;
		}

		// The ranks: global and friends tabs, each a podium for the first three, then lines, and the player's own line;
		// anonymous players get the two tabs that ask them to log in with Facebook instead.
		static RankPage RankPage(GameObject canvas, GameObject templates)
		{
			GameObject page = Child(canvas, "RanksPage");
			RankPage ranks = page.AddComponent<RankPage>();
			HUBButton globalTab = Tab(page, "GlobalTab", () => ranks.SwitchTab(0));
			HUBButton friendsTab = Tab(page, "FriendsTab", () => ranks.SwitchTab(1));
			RankLine linePrefab = RankLineView<RankLine>(Child(templates, "RankLine"));
			List<TabController> tabs = new List<TabController>();
			List<YourController> yours = new List<YourController>();
			foreach (string name in new[] { "Global", "Friends" })
			{
				GameObject tabObject = Child(Child(page, name), name + "Ranks");
				TabController tab = tabObject.AddComponent<TabController>();
				List<PodiumElement> podiums = new List<PodiumElement>();
				for (int i = 1; i <= 3; i++)
				{
					PodiumElement podium = RankLineView<PodiumElement>(Child(tabObject, name + "Podium" + i));
					Set(podium, "Picture", Child(podium.gameObject, "Picture").AddComponent<Image>());
					podium.gameObject.SetActive(false);
					podiums.Add(podium);
				}
				Set(tab, "podiums", podiums);
				Set(tab, "RankLinePrefab", linePrefab);
				Set(tab, "List", Child(tabObject, name + "Lines").transform);
				tabs.Add(tab);
				YourController your = Child(page, "Your" + name).AddComponent<YourController>();
				Set(your, "Line", RankLineView<RankLine>(Child(your.gameObject, "Your" + name + "Line")));
				yours.Add(your);
			}
			foreach (string name in new[] { "Global", "Friends" })
			{
				GameObject tabObject = Child(Child(page, name + "Anonymous"), name + "LoginNeeded");
				tabs.Add(tabObject.AddComponent<TabController>());
				Label(tabObject, name + "LoginText", "Log in with Facebook to see the ranks");
				YourController your = Child(page, "Your" + name + "Anonymous").AddComponent<YourController>();
				Button(your.gameObject, "RankLogin", ranks.FacebookLogin);
				yours.Add(your);
			}
			Set(ranks, "tabs", tabs);
			Set(ranks, "buttons", new List<HUBButton> { globalTab, friendsTab });
			Set(ranks, "YourLine", yours);
			return ranks;
		}

		static T RankLineView<T>(GameObject line) where T : RankLine
		{
			T view = line.AddComponent<T>();
			Set(view, "Position", UIText(line, "Position"));
			Set(view, "PlayerName", UIText(line, "PlayerName"));
			Set(view, "Score", UIText(line, "Score"));
			return view;
		}

		static LoginPage LoginPage(GameObject canvas, HubHeader header)
		{
			GameObject page = Child(canvas, "LoginPage");
			LoginPage login = page.AddComponent<LoginPage>();
			Label(page, "LoginText", "Log in to keep your progress and see your friends");
			Button(page, "FacebookLogin", login.FacebookLogin);
			header.SetOn(login);
			return login;
		}

		// The profile: picture, slug (checked as typed) and names, their error marks, and validate and logout.
		static ProfilePage ProfilePage(GameObject canvas, HubHeader header)
		{
			GameObject page = Child(canvas, "ProfilePage");
			ProfilePage profile = page.AddComponent<ProfilePage>();
			Set(profile, "ProfileImage", Child(page, "ProfileImage").AddComponent<Image>());
			InputField slug = TextInput(page, "Slug");
			slug.onValueChanged.AddPersistentListener(profile.CheckSlug);
			Set(profile, "Slug", slug);
			Set(profile, "FirstName", TextInput(page, "FirstName"));
			Set(profile, "LastName", TextInput(page, "LastName"));
			Set(profile, "ErrorFields", new ErrorObject
			{
				Slug = UIText(page, "SlugError"),
				FirstName = UIText(page, "FirstNameError"),
				LastName = UIText(page, "LastNameError"),
				MainField = UIText(page, "ProfileError")
			});
			Set(profile, "delayBetweenSlugCheck", 0.5f);
			Set(profile, "NewProfileImage", Blank());
			Button(page, "Validate", profile.ClickOnValidate);
			Button(page, "Logout", profile.Logout);
			header.SetOn(profile);
			return profile;
		}

		// The template scene: a camera, the page manager's menu, game and end canvases with their buttons, and the scene
		// loader that opens the hub over them.
		public static void BuildTemplateScene()
		{
			GameObject cameraObject = Root("Main Camera");
			cameraObject.AddComponent<Camera>();
			GameObject pages = Root("Pages");
			PageManager manager = pages.AddComponent<PageManager>();
			GameObject menu = Canvas("Menu");
			Set(menu.AddComponent<MenuController>(), "playButton", Child(menu, "Play").AddComponent<Button>());
			GameObject game = Canvas("Game");
			Set(game.AddComponent<GameController>(), "endButton", Child(game, "End").AddComponent<Button>());
			GameObject end = Canvas("EndGame");
			EndGameController endController = end.AddComponent<EndGameController>();
			Set(endController, "replayButton", Child(end, "Replay").AddComponent<Button>());
			Set(endController, "homeButton", Child(end, "Home").AddComponent<Button>());
			Set(manager, "canvasMenu", menu.GetComponent<MenuController>());
			Set(manager, "canvasGame", game.GetComponent<GameController>());
			Set(manager, "canvasEndGame", endController);
			GameObject loader = Root("HubLoader");
			loader.AddComponent<SceneLoader>();
			foreach (GameObject root in new[] { cameraObject, pages, menu, loader })
				root.SetActive(true);
		}

		// The cross-promotion medias (the end screen's cross-promotion button opens them): a popup, and the video view with
		// its store button. The manager that preloaded the video stays from the main scene.
		public static void BuildCrossPromotionScene()
		{
			GameObject canvas = Canvas("CrossPromoMedias");
			GameObject popup = Child(canvas, "PopUp");
			GameObject panel = Child(popup, "PopUpPanel");
			panel.AddComponent<Image>();
			CrossPromotionPopUp popupImage = Promotion<CrossPromotionPopUp>(Child(popup, "PopUpImage"), CROSSPROMOTION_TYPE.POPUP);
			Set(popupImage, "Panel", panel);
			Set(popupImage, "CrossButton", Button(popup, "PopUpClose", () => popup.SetActive(false)).gameObject);

			GameObject video = Child(canvas, "Video");
			CrossPromotionMediasView view = video.AddComponent<CrossPromotionMediasView>();
			view.crossPromotionType = CROSSPROMOTION_TYPE.VIDEO_404_434;
			view.whiteContainer = Child(video, "VideoFrame");
			view.videoContainer = Child(view.whiteContainer, "VideoImage").AddComponent<RawImage>();
			view.image = Child(view.whiteContainer, "VideoPoster").AddComponent<Image>();
			view.gameTitle = UIText(view.whiteContainer, "VideoTitle");
			Button(view.whiteContainer, "Store", view.GoToStore);
			Button(view.whiteContainer, "CloseVideo", () => video.SetActive(false));
			canvas.SetActive(true);
		}

		// A promotion image: sized by its format, with the image and button it requires; off until its promotion is loaded.
		static T Promotion<T>(GameObject go, CROSSPROMOTION_TYPE type) where T : CrossPromotionBehaviour
		{
			go.AddComponent<RectTransform>();
			T promotion = go.AddComponent<T>();
			Set(promotion, "AdsType", type);
			Set(promotion, "Image", go.GetComponent<Image>());
			Set(promotion, "Button", go.GetComponent<Button>());
			return promotion;
		}

		static InputField TextInput(GameObject parent, string name)
		{
			InputField input = Child(parent, name).AddComponent<InputField>();
			input.textComponent = UIText(input.gameObject, name + "Text");
			return input;
		}

		static Text UIText(GameObject parent, string name, string text = "")
		{
			Text label = Child(parent, name).AddComponent<Text>();
			label.text = text;
			return label;
		}
	}
}
