/*
 * Groups up to three cards and an optional Sala card; SetDoubtFlag marks the group and each
 * non-null member card as doubtful in one call.
 */
namespace NetMonitor.LoW.StaticData
{
    // キャラ
    class CardGroupStatic
    {
        public bool Doubt
        {
            get;
            set;
        }

        public CardStatic[] Cards = new CardStatic[3];
        public CardStatic Sala = null;

        public void SetDoubtFlag()
        {
            this.Doubt = true;
            foreach (CardStatic s in Cards)
                if (s != null)
                    s.Doubt = true;
            if (Sala != null)
                Sala.Doubt = true;
        }
    }
}
