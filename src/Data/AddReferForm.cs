/*
 * Builds a modal dialog with one row for each rubric that has a reference code: the code, the
 * label, the current-year amount and an input box. The constructor fills a four-column table from
 * both lists through AddRubriques. Each kept rubric and its box are appended to two parallel lists
 * at the same index. On OK, each box's text is written back into its rubric's ValeurReference. On
 * Annuler, the form closes without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace eCDFObjects.Data
{
    /// <summary>
    /// Fenêtre de saisie des valeurs de référence : une ligne par rubrique du bilan et des profits
    /// et pertes qui a un code de référence (code, libellé, montant de l'exercice, valeur à saisir).
    /// </summary>
    internal class AddReferForm : Form
    {
        /// <summary>
        /// Stays index-aligned with valeurlist. Entry i is the rubric whose value is typed in box
        /// i.
        /// </summary>
        private List<CRubriqueBP> rubriclist = new List<CRubriqueBP>();
        private List<TextBox> valeurlist = new List<TextBox>();
        private TableLayoutPanel tablerubriques;

        internal AddReferForm(List<CRubriqueBP> _bilanlist, List<CRubriqueBP> _profitpertelist)
        {
            Text = "Ajout des valeurs de référence";
            Size = new Size(700, 450);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;

            tablerubriques = new TableLayoutPanel();
            tablerubriques.Dock = DockStyle.Fill;
            tablerubriques.AutoScroll = true;
            // Each rubric adds exactly four controls, so every rubric fills one row of the table.
            tablerubriques.ColumnCount = 4;
            AddRubriques(_bilanlist);
            AddRubriques(_profitpertelist);

            Button btnok = new Button();
            btnok.Text = "OK";
            btnok.Click += new EventHandler(btnok_Click);
            Button btnannuler = new Button();
            btnannuler.Text = "Annuler";
            // Setting this DialogResult closes the modal form on click without running
            // btnok_Click, so no rubric is modified.
            btnannuler.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel panelboutons = new FlowLayoutPanel();
            panelboutons.Dock = DockStyle.Bottom;
            panelboutons.FlowDirection = FlowDirection.RightToLeft;
            panelboutons.Height = 35;
            // With right-to-left flow, the first control added ends up rightmost, so OK sits to
            // the left of Annuler.
            panelboutons.Controls.Add(btnannuler);
            panelboutons.Controls.Add(btnok);

            AcceptButton = btnok;
            CancelButton = btnannuler;
            Controls.Add(tablerubriques);
            Controls.Add(panelboutons);
        }

        // Une ligne par rubrique ayant un code de référence; une liste nulle (section non faite) est ignorée
        private void AddRubriques(List<CRubriqueBP> _rubriclist)
        {
            if (_rubriclist == null) return;
            foreach (CRubriqueBP rbpp in _rubriclist)
            {
                // A null code does not equal "", so a rubric with a null code still gets a row.
                if (rbpp.CodeReference == "") continue;
                TextBox txtvaleur = new TextBox();
                txtvaleur.Width = 150;
                tablerubriques.Controls.Add(NewLabel(rbpp.CodeReference));
                tablerubriques.Controls.Add(NewLabel(rbpp.Libelle));
                // The current culture sets the decimal separator: 1234.5 shows as 1234,50 under a
                // French culture.
                tablerubriques.Controls.Add(NewLabel(String.Format("{0:0.00}", rbpp.MontantValeurN_0)));
                tablerubriques.Controls.Add(txtvaleur);
                rubriclist.Add(rbpp);
                valeurlist.Add(txtvaleur);
            }
        }

        private Label NewLabel(string _text)
        {
            Label lbl = new Label();
            lbl.Text = _text;
            lbl.AutoSize = true;
            return lbl;
        }

        // Bouton OK : les valeurs saisies passent dans les rubriques
        private void btnok_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < rubriclist.Count; i++)
            {
                // The text is copied unparsed, so an empty box stores an empty string.
                rubriclist[i].ValeurReference = valeurlist[i].Text;
            }
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }
    }
}
