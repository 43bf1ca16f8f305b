using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using eCDFObjects.Data;
using Xunit;

namespace eCDFObjects.Tests
{
    public class AddReferFormTests
    {
        // Attend la fenêtre ouverte par la liasse, y tape les valeurs et clique sur OK (ou Annuler)
        private static void Saisir(bool _ok, params string[] _valeurs)
        {
            AddReferForm form = null;
            for (int i = 0; i < 600 && form == null; i++)
            {
                Thread.Sleep(100);
                form = Application.OpenForms.OfType<AddReferForm>().FirstOrDefault(f => f.Visible);
            }
            Assert.NotNull(form);
            form.Invoke(new Action(() =>
            {
                List<TextBox> zones = form.Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<TextBox>().ToList();
                Assert.Equal(_valeurs.Length, zones.Count);
                for (int i = 0; i < zones.Count; i++) zones[i].Text = _valeurs[i];
                ((Button)(_ok ? form.AcceptButton : form.CancelButton)).PerformClick();
            }));
        }

        // Les valeurs tapées pour les rubriques à code de référence vont dans le fichier; Annuler n'en met aucune.
        // Les profits et pertes ne sont pas faits : leur liste nulle est passée.
        [Fact]
        public void TypedReferenceValuesGoIntoTheFile()
        {
            using (Bases b = new Bases())
            {
                b.Rubrique(1, "A", "", "201", "202", 1, false, "1001");
                b.Rubrique(1, "A100", "A", "101", "102", 1);
                b.Rubrique(1, "P", "", "405", "406", 2, false, "1002");
                b.Compte(1, "2", 2, "A100");
                b.Compte(2, "10", 1, "P");
                b.Solde(2023, 1, 1000, 0);
                b.Solde(2023, 2, 0, 1000);

                var fin = b.Run(b.Params(1, true, false, false, _reference: true), w => Saisir(true, "1000,50", "7"));
                Assert.Null(fin.Error);
                Dictionary<string, string> champs = b.Champs("CA_BILAN");
                Assert.Equal("1000,50", champs["1001"]);
                Assert.Equal("7", champs["1002"]);

                fin = b.Run(b.Params(1, true, false, false, _reference: true), w => Saisir(false, "1000,50", "7"));
                Assert.Null(fin.Error);
                champs = b.Champs("CA_BILAN");
                Assert.False(champs.ContainsKey("1001"));
                Assert.False(champs.ContainsKey("1002"));
            }
        }
    }
}
