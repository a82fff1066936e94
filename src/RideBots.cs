namespace GarvoRia
{
    /// <summary>Boty na trasie; nazwy z różnych części gry są aliasami tych samych wartości.</summary>
    public enum RideBots
    {
        /// <summary>Bez botów.</summary>
        None = 0, Brak = None, Off = None,
        /// <summary>Grupa N botów jadąca z graczem, zmiany na czele.</summary>
        Group = 1, Grupa = Group,
        /// <summary>Duszek: wcześniejsza jazda gracza po GhostTrack.</summary>
        Ghost = 2, Duch = Ghost, Duszek = Ghost,
        /// <summary>Ruch: N botów rozsianych po trasie, każdy swoim tempem.</summary>
        Ruch = 3,
    }
}
