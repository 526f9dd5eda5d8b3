/*
 * Abstract base window for wizard pages: it sets a minimum size, can detach its Content for reuse
 * elsewhere, and leaves Plausi and OnLoad to subclasses.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Wizard
{
    public abstract class MibelixWizardPage : Window
    {
        public event EventHandler BtnBackClicked;
        public event EventHandler BtnForwardClicked;
        public event EventHandler BtnCloseClicked;
        public event EventHandler BtnFinishClicked;       

        public MibelixWizardPage() : base()
        {
            MinHeight = 500;
            MinWidth = 780;
        }

        public object GetGridChild()
        {
            // Detaching first lets the caller attach the returned content to another parent
            // without it remaining this window's logical child.
            RemoveLogicalChild(Content);
            return Content;
        }

        public void RemoveLogicalChild()
        {
            RemoveLogicalChild(Content);
        }

        public void SetHeader(string sText)
        {
        }

        public abstract bool Plausi();

        public abstract bool OnLoad();

    }
}
