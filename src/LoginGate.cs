/*
 * Builds the login gate UI in Awake: a full-screen backdrop and one card holding three mutually
 * exclusive views, switched by Pokaz. These are the e-mail and password form, the registration
 * view and the browser-code wait view. ZALOGUJ sends the credentials as JSON through
 * BridgeClient.SendWpApi and blocks repeat clicks until Odpowiedz runs. A 200 reply with ok set
 * unlocks the gate, stores the player's name and id in PlayerPrefs and hands over to the menu.
 * Once unlocked, Update keeps the gate hidden, and PokazJesliZablokowana brings it back only while
 * it is still locked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GarvoRia
{
    /// <summary>
    /// Bramka logowania nad menu: formularz (e-mail, hasło) logujący do konta Ligi przez przekaźnik
    /// mostka, widok rejestracji i widok logowania kodem w przeglądarce. Menu zostaje zasłonięte, dopóki
    /// logowanie się nie uda; JAZDA SWOBODNA rusza bez logowania, a po powrocie do menu bramka wraca.
    /// </summary>
    public class LoginGate : MonoBehaviour
    {
        public BridgeClient bridge;
        public MainMenuController menu;
        /// <summary>
        /// Awake replaces this with the generated root, so any value assigned in the Inspector is
        /// overwritten.
        /// </summary>
        public GameObject loginRoot;
        /// <summary>Formularz rejestracji (z przewijaną kolumną).</summary>
        public GameObject registerGroup;

        /// <summary>
        /// Only a successful Odpowiedz sets this, and nothing in this class clears it.
        /// </summary>
        private bool unlocked;
        /// <summary>Logowanie do konta Ligi udało się w tej sesji.</summary>
        public bool Zalogowany => unlocked;
        GameObject formGroup, webWaitGroup;
        TMP_InputField email, haslo;
        TMP_Text blad, kodTekst, newsletterTekst;
        Button zaloguj;
        /// <summary>
        /// czeka stays true from sending the request until Odpowiedz, so repeated clicks don't send
        /// duplicate requests.
        /// </summary>
        bool newsletter, czeka;

        void Awake()
        {
            // The root fills the whole parent in navy and carries LoginBackdrop, which animates
            // its colour.
            RectTransform root = (RectTransform)EventUi.Fill(transform, "LoginRoot", HudSkin.Navy).transform;
            loginRoot = root.gameObject;
            loginRoot.AddComponent<LoginBackdrop>();
            RectTransform karta = EventUi.Card(root, "Karta", EventUi.CardBg).rectTransform;
            EventUi.Place(karta, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(760f, 720f));
            EventUi.TopLeft(EventUi.Text(karta, "Tytul", "KONTO LIGI", 40f, HudSkin.Lime, UiRuntimeFonts.Display).rectTransform, 56f, 44f, 640f, 56f);

            // Each view is stretched inside the card below the title (top inset 130). All three
            // occupy the same area, and Pokaz shows only one at a time.
            RectTransform form = Widok(karta, "Form");
            formGroup = form.gameObject;
            email = Pole(form, "Email", "E-MAIL", 0f, TMP_InputField.ContentType.EmailAddress);
            haslo = Pole(form, "Haslo", "HASŁO", 110f, TMP_InputField.ContentType.Password);
            blad = EventUi.Text(form, "Blad", "", 18f, new Color(1f, 0.42f, 0.38f, 1f), UiRuntimeFonts.Body, TextAlignmentOptions.TopLeft, true);
            EventUi.TopLeft(blad.rectTransform, 0f, 220f, 648f, 50f);
            zaloguj = Przycisk(form, "Zaloguj", "ZALOGUJ", EventUi.BtnStyle.Primary, UiLogin, 280f);
            Przycisk(form, "JazdaBezLogowania", "JAZDA SWOBODNA BEZ LOGOWANIA", EventUi.BtnStyle.Ghost, () => menu.UiFreeRide(), 360f);
            Przycisk(form, "ZalozKonto", "NIE MASZ KONTA? ZAŁÓŻ JE", EventUi.BtnStyle.Link, UiSignup, 440f);

            RectTransform rej = Widok(karta, "Register");
            registerGroup = rej.gameObject;
            RectTransform kolumna = EventUi.ScrollColumn(rej, "Przewijanie", 0f, out _);
            // The scroll content has a fixed height of 640, enough to hold the newsletter toggle
            // at y 560 with its 64-pixel height (560 + 64 = 624).
            kolumna.sizeDelta = new Vector2(0f, 640f);
            EventUi.TopLeft(EventUi.Text(kolumna, "Opis", "Konto zakładasz na stronie Ligi. Z kontem Twoje jazdy, odcinki i treningi zapisują się w profilu, a wyniki trafiają do rankingów.",
                                         19f, HudSkin.Text2, UiRuntimeFonts.Body, TextAlignmentOptions.TopLeft, true).rectTransform, 0f, 0f, 640f, 120f);
            Przycisk(kolumna, "Zaloz", "ZAŁÓŻ KONTO NA STRONIE LIGI", EventUi.BtnStyle.Primary,
                     () => Application.OpenURL("https://league.example/rejestracja" + (newsletter ? "?newsletter=1" : "")), 140f);
            Przycisk(kolumna, "Wstecz", "MAM KONTO · ZALOGUJ", EventUi.BtnStyle.Link, DebugShowForm, 220f);
            newsletterTekst = Przycisk(kolumna, "Newsletter", "", EventUi.BtnStyle.Ghost, UiRegNewsletter, 560f).GetComponentInChildren<TMP_Text>();

            RectTransform web = Widok(karta, "WebWait");
            webWaitGroup = web.gameObject;
            EventUi.TopLeft(EventUi.Text(web, "Czekam", "CZEKAM NA PRZEGLĄDARKĘ…", 26f, HudSkin.TextHi, UiRuntimeFonts.DisplaySemi).rectTransform, 0f, 0f, 648f, 40f);
            kodTekst = EventUi.Text(web, "Kod", "", 56f, HudSkin.Lime, UiRuntimeFonts.Display, TextAlignmentOptions.Center);
            EventUi.TopLeft(kodTekst.rectTransform, 0f, 80f, 648f, 80f);
            Przycisk(web, "Wstecz", "WRÓĆ DO FORMULARZA", EventUi.BtnStyle.Link, DebugShowForm, 200f);

            Newsletter(false);
            // Starts on the login form, with the other two views hidden.
            DebugShowForm();
        }

        void Update()
        {
            // An unlocked gate never stays over the menu.
            if (unlocked && loginRoot.activeSelf) loginRoot.SetActive(false);
        }

        /// <summary>Wraca nad menu, jeśli logowanie się jeszcze nie udało (powrót do menu po jeździe bez logowania).</summary>
        public void PokazJesliZablokowana()
        {
            if (!unlocked) loginRoot.SetActive(true);
        }

        /// <summary>ZALOGUJ: puste pola są błędem od razu; resztę sprawdza Liga (przez mostek).</summary>
        void UiLogin()
        {
            if (czeka) return;
            // The e-mail is trimmed but the password is not, so a password made only of spaces
            // counts as filled in.
            if (email.text.Trim().Length == 0 || haslo.text.Length == 0)
            {
                blad.text = "Podaj e-mail i hasło.";
                return;
            }
            czeka = true;
            blad.text = "";
            // The button shows as disabled while the request is pending, and Odpowiedz enables it
            // again.
            EventUi.Restyle(zaloguj, EventUi.BtnStyle.Primary, false);
            // JsonUtility serialises the public fields of Dane, giving an object with login and
            // password keys.
            string body = JsonUtility.ToJson(new Dane { login = email.text.Trim(), password = haslo.text });
            bridge.SendWpApi("POST", "/auth/login", body, Odpowiedz);
        }

        /// <summary>
        /// A code of 0 is treated as no connection. Any other non-200 code, or a body without ok
        /// set, is reported as wrong credentials.
        /// </summary>
        void Odpowiedz(int code, string body)
        {
            czeka = false;
            EventUi.Restyle(zaloguj, EventUi.BtnStyle.Primary, true);
            // Only a 200 body is parsed. Missing fields keep their defaults, so ok stays false
            // unless the body sets it.
            Konto k = code == 200 ? JsonUtility.FromJson<Konto>(body) : null;
            if (k == null || !k.ok)
            {
                blad.text = code == 0 ? "Brak połączenia z Ligą: uruchom mostek i sprawdź internet." : "Nieprawidłowy e-mail lub hasło.";
                return;
            }
            unlocked = true;
            haslo.text = "";
            PlayerPrefs.SetString("liga.playerName", k.name);
            PlayerPrefs.SetInt("liga.userId", k.userId);
            Debug.Log("[login] zalogowano: " + k.name);
            loginRoot.SetActive(false);
            // PokazMenu calls PokazJesliZablokowana in turn, which does nothing now that unlocked
            // is set.
            menu.PokazMenu();
            // The discipline picker opens only while no discipline has been saved under
            // DyscyplinaStart.Klucz.
            if (!PlayerPrefs.HasKey(DyscyplinaStart.Klucz)) DyscyplinaStart.Pokaz(menu, true);
        }

        /// <summary>Widok rejestracji.</summary>
        public void UiSignup() { Pokaz(registerGroup); }

        /// <summary>Zgoda na newsletter w rejestracji: włącza ją albo wyłącza.</summary>
        public void UiRegNewsletter() { Newsletter(!newsletter); }

        /// <summary>Widok logowania kodem: kod do wpisania w przeglądarce.</summary>
        public void DebugShowWebWait(string code)
        {
            kodTekst.text = code;
            Pokaz(webWaitGroup);
        }

        public void DebugShowForm() { Pokaz(formGroup); }

        void Newsletter(bool on)
        {
            newsletter = on;
            newsletterTekst.text = (on ? "☑" : "☐") + "  NEWSLETTER: ZAPOWIEDZI ETAPÓW I NAGRODY";
        }

        void Pokaz(GameObject widok)
        {
            // A view is active exactly when it is the one passed in, so passing anything else
            // hides all three.
            formGroup.SetActive(widok == formGroup);
            registerGroup.SetActive(widok == registerGroup);
            webWaitGroup.SetActive(widok == webWaitGroup);
        }

        static RectTransform Widok(RectTransform karta, string nazwa)
        {
            RectTransform r = EventUi.Rect(nazwa, karta);
            EventUi.Stretch(r, 56f, 130f, 56f, 40f);
            return r;
        }

        static TMP_InputField Pole(RectTransform rodzic, string nazwa, string podpis, float y, TMP_InputField.ContentType typ)
        {
            // Each field takes 90 pixels: a 24-pixel caption at y, then a 60-pixel input 30 pixels
            // lower. The password field at 110 leaves a 20-pixel gap below the e-mail field.
            EventUi.TopLeft(EventUi.Text(rodzic, nazwa + "Podpis", podpis, 16f, HudSkin.Label, UiRuntimeFonts.Bold).rectTransform, 0f, y, 648f, 24f);
            Graphic tlo = EventUi.Fill(rodzic, nazwa, new Color(1f, 1f, 1f, 0.08f));
            EventUi.TopLeft(tlo.rectTransform, 0f, y + 30f, 648f, 60f);
            // The input component sits on the translucent background, so its whole area is
            // clickable. The text child is inset 18 pixels on each side.
            TMP_InputField pole = tlo.gameObject.AddComponent<TMP_InputField>();
            pole.contentType = typ;
            pole.textComponent = EventUi.Text(tlo.rectTransform, "Tekst", "", 24f, HudSkin.TextHi, UiRuntimeFonts.Body, TextAlignmentOptions.MidlineLeft);
            EventUi.Stretch(pole.textComponent.rectTransform, 18f, 0f, 18f, 0f);
            return pole;
        }

        static Button Przycisk(RectTransform rodzic, string nazwa, string napis, EventUi.BtnStyle styl, UnityEngine.Events.UnityAction akcja, float y)
        {
            Button b = EventUi.Button(rodzic, nazwa, napis, styl, akcja, out _, 20f, 12f);
            EventUi.TopLeft((RectTransform)b.transform, 0f, y, 648f, 64f);
            return b;
        }

        /// <summary>
        /// Request body for /auth/login; the field names become the JSON keys.
        /// </summary>
        [System.Serializable]
        class Dane
        {
            public string login;
            public string password;
        }

        /// <summary>
        /// Expected login reply: an ok flag, a display name and a numeric user id.
        /// </summary>
        [System.Serializable]
        class Konto
        {
            public bool ok;
            public string name;
            public int userId;
        }
    }
}
