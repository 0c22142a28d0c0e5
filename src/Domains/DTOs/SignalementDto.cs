namespace Com.Brimedor.Domains.DTOs
{
    /// <summary>
    /// Response shape for a report raised against content.
    /// </summary>
    public class SignalementDto
    {
        public long Id { get; set; }
        public string RaisonSignalement { get; set; } //Titre du signalement
        public string AutreRaison { get; set; } //Titre de l'autre raison du signalement
        /// <summary>
        /// Filled from the entity status enum's ToString, so the text follows the enum member
        /// names.
        /// </summary>
        public string Statut { get; set; } //Statut du signalement: En attente/Accepté/Refusé
    }
}
