using System;
using System.Windows.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Basisklasse aller Seiten im Hauptfenster (fraMain): das Hauptfenster ruft über sie
    /// Aktualisieren, Drucken, Kontowechsel, Layout und Schließen der aktuellen Seite auf.
    /// </summary>
    public class MibelixPageBase : Page
    {
        public delegate void KontoChangedEventHandler(Int32 newId);
        /// <summary>Die Seite hat selbst ein anderes Konto gewählt.</summary>
        public event KontoChangedEventHandler KontoChangedEvent;

        public MibelixOption.mibelixPages Page { get; set; }

        public virtual void Aktualisiere() { }
        public virtual void Drucken() { }
        public virtual void KontoChanged() { }
        public virtual void RefreshLayout() { }
        /// <summary>true, wenn die Seite verlassen werden darf.</summary>
        public virtual bool PageClosing() { return true; }

        protected void RaiseKontoChangedEvent(Int32 newId)
        {
            if (KontoChangedEvent != null) KontoChangedEvent(newId);
        }
    }
}
