/*
 * Rebuilds the pre-ride variant panel for the current category `kat`. BuildVariants clears the
 * panel, asks Variants for the tiles, an extra-section key and a note, and lays the tiles out in a
 * grid. It then appends the section that the key names, places the note and stores the total
 * height in varH. Each Var's pick closure changes `st` or other screen state and calls Refresh.
 * VarSig joins every value the panel reads into one string, which changes whenever the panel's
 * content would change. BotsNote and GhostNieDojechal supply the ghost-mode note, including the
 * check that the chosen ride reaches the start point.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using GarvoRia.Core;
using GarvoRia.Events;
using GarvoRia.Ftp;

namespace GarvoRia
{
    // Dodatkowe opcje przed jazdą.
    public partial class RideOptionsScreen : MonoBehaviour
    {
        /// <summary>
        /// Lays everything out top-down with a running `y` in unscaled units, wrapping each
        /// position and size in S() when it is applied to a RectTransform.
        /// </summary>
        void BuildVariants()
        {
            // Walks the children from the last index down so the remaining indices stay valid
            // while each old tile is destroyed.
            for (int i = warContent.childCount - 1; i >= 0; i--) Destroy(warContent.GetChild(i).gameObject);
            bool kom = uk == Uklad.Komputer, pion = uk == Uklad.Pion;
            // Panel width depends on the layout: the full `bw` in the vertical layout, a fixed 416
            // on computer, and otherwise `bw` minus the space taken by the other columns.
            float w = pion ? bw : kom ? 416 : bw - 756;
            // Variants also returns the extra-section key, the note, whether the note is a
            // warning, and whether the tiles are the small kind (only the difficulty category sets
            // this).
            var lista = Variants(out string extra, out string notka, out bool zlaNotka, out bool male);

            float y = 0f;
            // The computer layout puts the category name in the header; the other layouts show
            // only the word itself.
            var naglowek = EventUi.Ellipsis(EventUi.Text(warContent, "Naglowek", kom ? "WARIANT  ·  " + KatNazwa(kat) : "WARIANT",
                                                        S(kom ? 12.5f : 17f), HudSkin.Text2, UiRuntimeFonts.DisplaySemi, TextAlignmentOptions.TopLeft, false));
            naglowek.characterSpacing = kom ? KomDockGap : 3f;
            EventUi.TopLeft(naglowek.rectTransform, 0, 0, S(w), S(kom ? 18 : KafelCut));
            y += kom ? 28 : 30;

            // Base tile heights for the title and subtitle lines, by layout: computer, vertical,
            // then the rest.
            float h =            kom? 17.5f:
                                 pion? 23f:
                                 21f;
            float hsub =         kom? 14.5f:
                                 pion? 19f:
                                 17.5f;
            float spacing =      kom? 8f:
                                 9f;
            // Small tiles go up to 5 per row, so the 7 difficulty presets on a laptop give
            // min(7,5) = 5 columns. Normal tiles use 2 columns in the vertical layout, 2 on
            // computer when there are exactly two tiles, and 1 otherwise.
            int cols = male ? (pion || !kom ? Mathf.Min(lista.Count, 5) : 1) : (pion ? 2 : kom && lista.Count == 2 ? 2 : 1);
            // On computer, small tiles are always stacked in a single column.
            if (male && kom) cols = 1;
            // Two-column computer tiles get a shorter title line so both fit side by side.
            if (kom && cols == 2) h = 16f;
            // Column width shares the panel after the gaps, for example (416 − 8) / 2 = 204 for
            // two computer columns.
            float szer = cols > 1 ? (w - spacing * (cols - 1)) / cols : w;
            int ki = 0;
            float wiersz = 0f;
            foreach (var v in lista)
            {
                // VarTile returns the height it actually used. The tile's x position is its column
                // index times the width plus gap.
                float hv = VarTile(warContent, v, (szer + spacing) * ki, y, szer, h, hsub, male && cols > 1, male && kom);
                // A row is as tall as its tallest tile, so tiles with wrapped subtitles push the
                // next row down.
                wiersz = Mathf.Max(wiersz, hv);
                // Once a row is full, y moves past it and the column and height counters reset.
                if (++ki >= cols) { y += wiersz + spacing; ki = 0; wiersz = 0f; }
            }
            // Closes a partly filled last row, for example the fourth tile in a two-column grid.
            if (ki > 0) y += wiersz + spacing;

            if (extra == "ile")
            {
                y += 4;
                // Bot group size cannot go below 1 through the minus button. Every change rebuilds
                // through Refresh.
                float wys = Stepper(warContent, y, w, "ILE BOTÓW", st.GroupN.ToString(),
                    () => { st.GroupN = Mathf.Max(1, st.GroupN - 1); Refresh(); },
                    () => { st.GroupN++; Refresh(); });
                y += wys + spacing;
            }
            else if (extra == "dokl")
            {
                y += 4;
                if (kat == "diff")
                {
                    // Fine adjustment moves the difficulty in steps of 5 points, between the
                    // preset tiles.
                    float wys = Stepper(warContent, y, w, "DOKŁADNIE", st.DiffPct + " %",
                        () => { st.DiffPct -= 5; Refresh(); },
                        () => { st.DiffPct += 5; Refresh(); });
                    y += wys + spacing;
                }
                else
                {
                    // Fine adjustment moves CdA in steps of 0.01, shown through PlCda.
                    float wys = Stepper(warContent, y, w, "DOKŁADNIE", PlCda(st.Cda),
                        () => { st.Cda -= 0.01; Refresh(); },
                        () => { st.Cda += 0.01; Refresh(); });
                    y += wys + spacing;
                }
            }

            // Jazda na duszku wybiera ślad do jazdy pod panelem wariantu.
            else if (extra == "jazdy" && RideGhosts.State == RideGhosts.ListState.Ready && RideGhosts.Rides.Length > 0)
            {
                // The ghost ride list only appears once RideGhosts has finished loading a
                // non-empty list. The other states are explained by BotsNote.
                y += 2;
                var lh = ListaH(y, w, "JazdyH", "TWOJE JAZDY NA TEJ TRASIE");
                y += lh;
                int ile = 0;
                foreach (var j in RideGhosts.Rides) {
                    // Shows at most six rides and stops at the first null entry.
                    if (j == null || ile >= 6) break;
                    string id = j.id;
                    string opis = RideGhosts.Label(j) + (j.start_m > 0 ? "  ·  od km " + Km(j.start_m) : "");
                    // Choosing a ride stores its id, asks RideGhosts for its track, and refreshes.
                    // The row height plus a layout-dependent gap moves y down.
                    y += Row(warContent, y, w, opis, "", st.GhostRide == id, () => {
                        st.GhostRide = id; RideGhosts.RequestTrack(Bridge, id, null); Refresh(); }) + (kom ? 6 : 8);
                    ile++;
                }
            }
            else if (extra == "treningi") // wybór zapisanych treningów pod kafelkami
            {
                var treningi = Treningi();
                if (treningi.Count > 0)
                {
                    y += 2;
                    var lh = ListaH(y, w, "TreningiH", "TWOJE TRENINGI");
                    y += lh;
                    // Highlight key for the pending workout. It stays empty when no workout is
                    // chosen, and the Length check then stops any row from being marked.
                    string wKat = Workout && WorkoutRun.Pending != null ? WorkoutRun.Pending.id : "";
                    foreach (var t in treningi) { var td = t;
                        string nazwa = string.IsNullOrEmpty(t.name) ? "Trening" : t.name;
                        // The computer layout uses the dedicated workout row. The others use the
                        // generic row, naming untitled workouts "Trening" and showing the
                        // duration.
                        float wys = kom ? TreningRow(warContent, y, w, td, wKat.Length > 0 && t.id == wKat) + 6
                                        : Row(warContent, y, w, nazwa, TreningMin(t), wKat.Length > 0 && t.id == wKat, () => TreningWybierz(td)) + 8;
                        y += wys; }
                }
                y += 4;
                // Button height by layout: computer, vertical, then the rest. The button is added
                // even when there are no saved workouts.
                float j = kom ? 40 : pion ? 54 : 48;
                EventUi.TopLeft(EventUi.Button(warContent, "TreningNowy", "+  UTWÓRZ TRENING",
                                               EventUi.BtnStyle.Ghost, TreningUtworz, out _, S(kom ? 13 : 16), 12).transform as RectTransform, 0, S(y), S(w), S(j));
                y += j + KomDockGap;
            }
            else if (extra == "trasy") // wybór tras dla jazdy na kilku trasach
            {
                y += 2;
                var lh = ListaH(y, w, "TrasyH", "DODAJ TRASY PO KOLEI");
                y += lh;
                // Route ids are compared in lower case throughout this list, so differences in
                // case do not split one route in two.
                string pierwszy = RouteId().ToLowerInvariant();
                bool na5 = KilkaIle() >= 5;
                var dane = KilkaKatalog();
                { int pos = dane.FindIndex(x => x.routeId.ToLowerInvariant() == pierwszy);
                  if (pos > 0) { var r = dane[pos]; dane.RemoveAt(pos); dane.Insert(0, r); } }

                foreach (var rj in dane)
                {
                    var r = rj;
                    string id = rj.routeId.ToLowerInvariant(), nazwa = string.IsNullOrEmpty(rj.name) ? rj.routeId : rj.name;
                    string opis = Pl1(rj.km) + " km";

                    if (id == pierwszy)
                    {
                        // The starting route is always shown as selected and has no click action.
                        y += KilkaRow(warContent, y, w, "START", nazwa, opis, true, false, null) + 6;
                        continue;
                    }

                    long z; float post;
                    // KilkaStan also returns the download size `z` and the progress `post`, which
                    // the rows below show.
                    var stan = KilkaStan(rj, out z, out post);
                    if (stan == MapState.Downloading)                       // pobiera, pokaż postęp
                    { y += KilkaRow(warContent, y, w, "", nazwa, "", false, false, null, post, "pobieranie · " + Rozmiar(z)) + 6; continue; }
                    // A route that has not been downloaded cannot be added. Its row either offers
                    // the download or explains why it cannot.
                    if (!Pobrana(stan))                   // tej trasy jeszcze nie ma u nas
                    {
                        // A download is offered only when the route is not offline and the tile
                        // download UI exists. Otherwise the row gets no action.
                        bool ok = stan != MapState.Offline && MapTilesDownloadUi.I != null;
                        string opisStanu;
                        switch (stan)
                        {
                            case MapState.Offline: opisStanu = "niedostępna · " + opis; break;
                            case MapState.Error:   opisStanu = "błąd pobierania · " + opis; break;
                            // The size is shown only when it is known to be above zero.
                            default:               opisStanu = (z > 0 ? Rozmiar(z) + " · " : "") + opis; break;
                        }
                        y += KilkaRow(warContent, y, w, "", nazwa, "", false, false, ok ? new Action(() => KilkaPobierz(r)) : null, -1, opisStanu) + 6;
                        continue;
                    }
                    // Position in kilkaLista gives the route's running number. The start route is
                    // 1, so the first added route (i = 0) shows 2 and the second shows 3.
                    int i = kilkaLista.IndexOf(id);
                    bool wybrana = i >= 0;
                    // Once five routes are counted, unselected routes are disabled. Already
                    // selected ones keep their click action.
                    bool limit = !wybrana && na5;
                    y += KilkaRow(warContent, y, w, wybrana ? (i + 2).ToString() : "+", nazwa, opis, wybrana, limit, limit ? null : new Action(() => KilkaKlik(r.routeId))) + 6;
                }
            }
            else if (extra == "cdainfo") // CdA z profilu nie idzie zmienić ręcznie, tylko mailem do potwierdzenia
            {
                y += 2;
                var lh = ListaH(y, w, "CdaH", ZSylwetki ? "CdA Z POMIARU" : "WŁASNE CdA");
                y += lh;
                var tekst = EventUi.Text(warContent, "CdaInfo",
                                         ZSylwetki ? "CdA z pomiaru ustawimy po oficjalnym potwierdzeniu. Wyślij je na " + CdaMail + "."
                                                   : "Żeby ustawić Twoje CdA, potrzebne jest oficjalne potwierdzenie z pomiaru. Wyślij je na " + CdaMail + ".",
                                         S(kom ? 14.5f : pion ? 18.5f : 17f), HudSkin.TextHi, UiRuntimeFonts.Bold, TextAlignmentOptions.TopLeft, true);
                // Text height is measured at the scaled width, rounded up, then divided by `u`
                // before it is added to y.
                float wys = Mathf.Ceil(tekst.GetPreferredValues(tekst.text, S(w), 0).y) / u;
                EventUi.TopLeft(tekst.rectTransform, 0, S(y), S(w), S(wys));
                y += wys + KomDockGap;
                float j = kom ? 40 : pion ? 54 : 48;
                EventUi.TopLeft(EventUi.Button(warContent, "CdaMail", "NAPISZ NA " + CdaMail,
                                               EventUi.BtnStyle.Blue, CdaNapisz, out _, S(kom ? 13 : 16), 12).transform as RectTransform,
                                0, S(y), S(w), S(j));
                y += j + 12;
            }
            else if (extra == "odc") // wybór odcinka, start 100 m przed nim
            {
                y += 2;
                var lh = ListaH(y, w, "OdcH", "ZACZNIJ 100 M PRZED");
                y += lh;
                // Each segment row starts the ride 100 m before the segment. The shown km is
                // clamped at 0 for segments that start within the first 100 m.
                foreach (var s in segs)
                {
                    var sl = s;
                    y += Row(warContent, y, w, SegName(s), "km " + Km(Mathf.Max(0, s.start_m - 100)), stSeg == s.id,
                        () => { PickStart(RideStartMode.Odcinek, sl.start_m - 100, sl.id); }) + (kom ? 6 : 8);
                }
            }

            // The note always goes last, in amber when Variants marked it as a warning, otherwise
            // muted.
            if (notka.Length > 0)
            {
                var tn = EventUi.Text(warContent, "Notka", notka, S(kom ? 14.5f : pion ? 18.5f : 17f),
                                      zlaNotka ? Amber : HudSkin.Muted,
                                      UiRuntimeFonts.Bold, TextAlignmentOptions.TopLeft, true);
                float wys = Mathf.Ceil(tn.GetPreferredValues(notka, S(w), 0f).y) / u;
                EventUi.TopLeft(tn.rectTransform, 0, S(y + 2), S(w), S(wys));
                y += wys + KomDockGap;
            }
            // varH keeps the unscaled total height. Outside the vertical layout the content rect
            // is also resized to it.
            varH = y;
            if (!pion && warContent != null) warContent.sizeDelta = new Vector2(0, S(y));
        }

        /// <summary>
        /// Any value that changes what BuildVariants draws is part of this string. For bots, stM is
        /// rounded to 100 m steps (1249 gives 12, 1251 gives 13). Other categories only note
        /// whether stM ≥ 1. Multi-route and workout details are added only in their own categories.
        /// </summary>
        string VarSig()
        {
            return kat + "|" + st + "|" + st.GroupN + "|" + st.GhostRide + "|" + st.DiffPct + "|" + st.Cda + "|" + PanelOk + StartOk + ErgNo + Cps + Ftp + Workout + "|" + stMode +
                   "|" + (kat == "bots" ? Mathf.RoundToInt(stM / 100f) : stM >= 1f ? 1 : 0) + "|" + stSeg + "|" + segsVer + "|" + lastOk + "|" + RideGhosts.ListVersion + "|" + RideGhosts.State + "|" + (RideGhosts.Cached(st.GhostRide) != null) +
                   (kat == "kilka" ? "|" + kilkaOn + KilkaOk + "|" + string.Join(",", kilkaLista) + "|" + KilkaStanySig() : "") +
                   (kat == "trening" ? "|" + (WorkoutRun.Pending != null ? WorkoutRun.Pending.id : "") + "|" + TreningiSig() : "");
        }

        /// <summary>
        /// Resets every output first, so a category that sets nothing returns no extra section and
        /// no note. An unknown `kat` gives an empty list.
        /// </summary>
        List<Var> Variants(out string extra, out string note, out bool noteWarn, out bool small)

        {
            extra = "";
            note = "";
            noteWarn = false;
            small = false;
            var o = new List<Var>();
            var c = Cfg;

            // Touch wording is used on mobile platforms and in every layout except laptop.
            bool dotyk = LigaPlatforma.Mobilna || uk != Uklad.Laptop;
            switch (kat)
            {
                case "trening":
                    o.Add(new Var { key = "bez", title = "BEZ TRENINGU", sub = "Wolna jazda w swoim tempie",
                                    on = !Workout, pick = TreningBez });
                    extra = "treningi";
                    if (Treningi().Count == 0) note = "Nie masz jeszcze zapisanych treningów. Utwórz pierwszy albo zaimportuj plan w TRENINGI.";
                    break;

                case "start":
                    // Continue is offered only when a previous ride position is available.
                    if (lastOk) o.Add(new Var {
                        key="kont", title="KONTYNUUJ", sub="Skończyłeś na km " + Km(lastM) + " (" + RideStart.DayLabel(lastAt) + ")",
                        on=stMode==RideStartMode.Kontynuuj, en=StartOk, pick=() => PickStart(RideStartMode.Kontynuuj, lastM, "") });
                    // "From the start" is also marked when a map point below 1 m is chosen. This
                    // matches the map-point tile's stM ≥ 1 test, so the two tiles are not marked
                    // together.
                    o.Add(new Var { key = "nowa", title = "OD NOWA", sub = "Start na linii startu",
                                    on = stMode == RideStartMode.Od_nowa || (stMode == RideStartMode.Miarowy && stM < 1), en = StartOk,
                                    pick = () => PickStart(RideStartMode.Od_nowa, 0, "") });
                    if (segs.Count > 0) o.Add(new Var { key = "odc", title = "PRZED ODCINKIEM", sub = "Start 100 m przed odcinkiem",
                                    on = stMode == RideStartMode.Odcinek, en = StartOk,
                                    pick = () => { var s = SegById(stSeg) ?? NextSeg(stM) ?? segs[0]; PickStart(RideStartMode.Odcinek, s.start_m - 100, s.id); } });
                    o.Add(new Var { key = "punkt", title = "PUNKT NA MAPIE",
                                    sub = dotyk ? "Dotknij trasę albo profil" : "Kliknij trasę na mapie albo profil",
                                    on = stMode == RideStartMode.Miarowy && stM >= 1, en = StartOk,
                                    pick = () => PickStart(RideStartMode.Miarowy, stM >= 1 ? stM : LenM() * 0.5f, "") });
                    if (stMode == RideStartMode.Odcinek && StartOk) extra = "odc";
                    if (!StartOk) { note = NPanel; noteWarn = true; }
                    break;

                case "kilka":
                    bool kk = uk == Uklad.Komputer;
                    // Single route counts as chosen whenever multi-route is off or not allowed, so
                    // one tile is always marked.
                    o.Add(new Var { key = "0", title = "JEDNA TRASA", sub = kk ? "Cała jazda na jednej trasie, jak dotąd" : "Jak dotąd",
                                    on = !kilkaOn || !KilkaOk, en = KilkaOk, pick = () => { kilkaOn = false; Refresh(); } });
                    o.Add(new Var { key = "1", title = "KILKA TRAS", sub = kk ? "Do 5 tras po kolei, jeden plik .FIT" : "Do 5 tras po kolei",
                                    on = kilkaOn && KilkaOk, en = KilkaOk, pick = () => { kilkaOn = true; Refresh(); } });
                    if (kilkaOn && KilkaOk) extra = "trasy";
                    // Only one note is shown: the not-allowed warning first, then the five-route
                    // limit, then the explanation outside the laptop layout.
                    if (!KilkaOk) { note = NPanel; noteWarn = true; }
                    else if (kilkaOn && KilkaIle() >= 5) note = "Maksymalnie 5 tras w jednej jeździe.";
                    else if (kilkaOn && uk != Uklad.Laptop) note = "START NA TRASIE i duszek: tylko pierwsza trasa. Grupa botów jedzie na każdej. Po ostatniej trasie jazda trwa dalej w kółko.";
                    break;

                case "erg":
                    // During an FTP test ERG is shown as on and both tiles are disabled. They are
                    // also disabled when the trainer reports no ERG.
                    o.Add(new Var { key = "1", title = "ERG WŁĄCZONY", sub = "Trenażer trzyma moc z treningu",
                                    on = st.Erg || Ftp, en = !Ftp && !ErgNo, pick = () => { st.Erg = true; Refresh(); } });
                    o.Add(new Var { key = "0", title = "BEZ ERG", sub = "Moc trzymasz przerzutkami",
                                    on = !st.Erg && !Ftp, en = !Ftp && !ErgNo, pick = () => { st.Erg = false; Refresh(); } });
                    note = Ftp ? "Test FTP zawsze prowadzi ERG." :
                           ErgNo ? "Twój trenażer nie obsługuje ERG, cele trzymasz sam." : "";
                    noteWarn = ErgNo;
                    break;

                case "segs":
                    o.Add(new Var { key = "1", title = "WSZYSTKIE", sub = "Liczą się same, bez klikania START",
                                    on = !st.SegsOff, en = SegCdaOk, pick = () => { st.SegsOff = false; Refresh(); } });
                    o.Add(new Var { key = "0", title = "BEZ ODCINKÓW", sub = "Nic nie mierzymy, nic nie zasłania ekranu",
                                    on = st.SegsOff, en = SegCdaOk, pick = () => { st.SegsOff = true; Refresh(); } });
                    // Both tiles stay visible but disabled when SegCdaOk is false, and the note
                    // explains why.
                    if (!SegCdaOk) { note = "Z własnym CdA ta jazda i tak jest poza rankingami odcinków."; noteWarn = true; }
                    break;

                case "biegi":
                    o.Add(new Var { key = "0", title = "STANDARD", sub = "Trenażer sam dochodzi do nowego oporu",
                                    on = st.GearFast == 0, en = !Cps, pick = () => { st.GearFast = 0; Refresh(); } });
                    o.Add(new Var { key = "1", title = "SZYBKA", sub = "Nowy bieg czujesz od razu",
                                    on = st.GearFast == 1, en = !Cps, pick = () => { st.GearFast = 1; Refresh(); } });
                    o.Add(new Var { key = "2", title = "BARDZO SZYBKA", sub = "Dla trenażerów, które długo zmieniają opór",
                                    on = st.GearFast == 2, en = !Cps, pick = () => { st.GearFast = 2; Refresh(); } });
                    // Gear speed tiles are disabled with Cps, and the note explains that the
                    // option has no effect.
                    if (Cps) { note = "Twój miernik mocy nie zmienia oporu, więc ta opcja nic nie zmieni."; noteWarn = true; }
                    break;

                case "bots":
                    {
                        // The "only you" wording needs both solo mode and PanelOk.
                        bool soloNa = st.Solo && PanelOk;
                        o.Add(new Var { key = "brak", title = "BEZ BOTÓW", sub = soloNa ? "Na trasie tylko Ty"
                                                                                        : "Na trasie Ty i inni gracze",
                                        on = st.Bots == RideBots.Brak,
                                        pick = () => { st.Bots = RideBots.Brak; Refresh(); } });
                        o.Add(new Var { key = "grupa", title = "GRUPA", sub = "Po dwóch, zmiana na czele co 30 s",
                                        on = st.Bots == RideBots.Grupa,
                                        pick = () => { st.Bots = RideBots.Grupa; Refresh(); } });
                        // The ghost tile exists only when the remote config flag is nonzero.
                        // Picking it starts loading the ride list for this route.
                        if (c.ro_ghost_on != 0)
                            o.Add(new Var { key = "duszek", title = "DUSZEK", sub = "Twoja wcześniejsza jazda",
                                            on = st.Bots == RideBots.Duszek,
                                            pick = () => { st.Bots = RideBots.Duszek; RideGhosts.RequestList(Bridge, RouteId()); Refresh(); } });
                        // Group mode adds the bot-count stepper, and ghost mode adds the ride
                        // list.
                        extra = st.Bots == RideBots.Grupa ? "ile" : st.Bots == RideBots.Duszek ? "jazdy" : "";
                        note = BotsNote(out noteWarn);
                        break;
                    }

                case "solo":
                    o.Add(new Var { key = "0", title = "WYŁĄCZONE", sub = "Widzisz innych graczy",
                                    on = !st.Solo, en = PanelOk, pick = () => { st.Solo = false; Refresh(); } });
                    o.Add(new Var { key = "1", title = "WŁĄCZONE", sub = "Bez innych graczy, boty i duszek mogą jechać",
                                    on = st.Solo, en = PanelOk, pick = () => { st.Solo = true; Refresh(); } });
                    if (!PanelOk) { note = NPanel; noteWarn = true; }
                    break;

                case "diff":
                {
                    small    = true;
                    // Presets and the fine stepper are usable only with PanelOk, without Cps and
                    // with ERG off.
                    bool dok = PanelOk && !Cps && !ErgOn;
                    var opcje = new (int pct, string opis)[] { (0, "Płasko"), (25, "Lekko"), (50, "Połowa nachylenia"),
                                                               (75, "Prawie jak w terenie"), (100, "Jak w terenie"), (125, "Mocniej niż w terenie"), (150, "Dużo mocniej") };
                    // Only presets inside the configured range are listed. With a range of 0–100,
                    // the five tiles 0 to 100 remain.
                    foreach (var oo in opcje)
                        if (oo.pct >= Cfg.ro_diff_min && oo.pct <= Cfg.ro_diff_max)
                            o.Add(new Var { key = oo.pct.ToString(), title = oo.pct + " %", sub = oo.opis, on = st.DiffPct == oo.pct, en = dok, pick = () => { st.DiffPct = oo.pct; Refresh(); } });
                    extra = dok ? "dokl" : "";
                    note  = !PanelOk ? NPanel : Cps ? "Twój miernik mocy nie zmienia oporu, ta opcja nic tu nie zmieni."
                                                    : ErgOn ? "W ERG trenażer trzyma moc z treningu. Odczuwanie zadziała, gdy wyłączysz ERG." : "";
                    // Any non-empty difficulty note is treated as a warning.
                    noteWarn = note.Length > 0;
                    break;
                }

                case "cda":
                {
                    // Three cases: no choice with a body-based CdA, no choice with the default, or
                    // a free choice among tiles.
                    if (!CdaWybor && ZSylwetki)
                    {
                        o.Add(new Var { key="std", title=TwojeCda + " · TWOJE", sub="Ze wzrostu i wagi: " + SylwetkaTxt(), on=true });
                        extra = "cdainfo";
                        note  = "Opór powietrza liczy się z Twojego wzrostu i wagi w każdej jeździe i w wyścigach Ligi. Wzrost podajesz raz, potem jest zamrożony.";
                        break;
                    }

                    if (!CdaWybor)
                    {
                        o.Add(new Var { key="std", title=Pl2(0.35)+" · DOMYŚLNE", sub="Takie CdA ma każdy zawodnik", on=true });
                        extra = "cdainfo";
                        note  = "Na etapach Ligi CdA ustawia się samo z Twojego wzrostu i wagi. Wzrost podajesz raz w profilu na profil.example. Zmienione CdA nie jest brane pod uwagę we wszystkich wyścigach, tylko w oznaczonych.";
                        break;
                    }

                    // The own-CdA tile copies RideOpts.OwnCda into st.Cda. Its marked state
                    // follows st.StandardCda instead of comparing values.
                    if (ZSylwetki) { var z = RideOpts.OwnCda;
                        o.Add(new Var { key="own", title=TwojeCda, sub="TWOJE · ze wzrostu i wagi", on=st.StandardCda, en=PanelOk,
                                        pick=() => { st.Cda = z; Refresh(); } }); }
                    var statyczne = new (string opis, double v)[] { ("WYPROSTOWANA", 0.40), ("SZOSOWA", 0.35), ("AERO", 0.30), ("CZASÓWKA", 0.25) };
                    foreach (var s in statyczne)
                        if (s.v >= Cfg.ro_cda_min - 1e-6 && s.v <= Cfg.ro_cda_max + 1e-6)
                            o.Add(new Var { key = Pl2(s.v), title = Pl2(s.v), sub = s.opis + (!ZSylwetki && Math.Abs(s.v - 0.35) < .005 ? " · standard Ligi" : ""), on = (!ZSylwetki || !st.StandardCda) && Math.Abs(st.Cda - s.v) < .005,
                                            en = PanelOk, pick = () => { st.Cda = s.v; Refresh(); } });

                    extra = PanelOk ? "dokl" : "";
                    // Any CdA other than the standard one gets a warning note.
                    note  = !PanelOk ? NPanel : !st.StandardCda ? "Ta jazda nie wejdzie do rankingów odcinków na czas." : "";
                    noteWarn = note.Length > 0;
                    break;
                }
            }
            return o;
        }

        string BotsNote(out bool warn)
        {
            warn = false;
            // Only ghost mode has a note. In every other bot mode it is empty and not a warning.
            if (st.Bots != RideBots.Duszek) return "";
            switch (RideGhosts.State)
            {
                case RideGhosts.ListState.Loading: return "Wczytuję Twoje jazdy na tej trasie.";
                case RideGhosts.ListState.Error:   warn = true; return RideGhosts.Error;
                case RideGhosts.ListState.Ready:
                    if (RideGhosts.Rides.Length == 0) return "Nie masz jeszcze jazd na tej trasie. Przejedź ją raz, a pojawi się tu Twój duszek.";
                    // Checked only after the list is ready and non-empty, so the warning concerns
                    // the chosen ride.
                    if (GhostNieDojechal()) { warn = true; return "Ta jazda nie dojechała do km " + Km(stM) + ". Wybierz inną albo zacznij od nowa."; }
                    return "Duszek ruszy z Tobą z tego samego miejsca i pojedzie tak jak Ty wtedy.";
            }
            return "";
        }

        // Wybrany duszek musi dojechać do wybranego miejsca startu.
        bool GhostNieDojechal()
        {
            // Without a chosen start point, a chosen ride, or its cached track, nothing is
            // reported yet.
            if (stM < 1 || string.IsNullOrEmpty(st.GhostRide)) return false;
            var o = RideGhosts.Cached(st.GhostRide);
            if (o == null) return false;
            // Align gets the start point, the route length minus the lead distance (0 when the
            // lead is at least the length), and the lead. A false result means the ride does not
            // cover the start.
            float len = LenM(), lead = LeadM();
            return !o.Align(stM, len > lead ? len - lead : 0, lead, out _);
        }
    }
}
