using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Xunit;

namespace Banco.Tests
{
    public class PrintTests
    {
        // A depot list as clsDepot builds it: columns in 1/10 mm, the page width is shared by them.
        [Fact]
        public void TableColumnsShareThePageByTheirWidthsAndRowsGetOneCellPerColumn()
        {
            var pd = new PrintDirector();
            Block block = pd.NewBlock("Tabelle", "1");
            Table tb = pd.CreateTable(1);
            tb.Columns.Add("Anzahl", "Anzahl", 180, eHorizontalAlignment.Links);
            tb.Columns.Add("Name", "Name", 1180, eHorizontalAlignment.Links);
            tb.Columns.Add("Saldo", "Saldo in EUR", 340, eHorizontalAlignment.Rechts, eVerticalAlignment.Middle);
            TableRow tr = tb.Rows.Add();
            tr[2].Text = "1.234,56";
            tr[2].Font = eFont.TableHeaderCell;
            block.AddTable(tb);

            double[] anteile = tb.Anteile();
            Assert.Equal(180.0 / 1700, anteile[0], 6);
            Assert.Equal(1180.0 / 1700, anteile[1], 6);
            Assert.Equal(3, tr.Cells.Count);
            Assert.Equal(eHorizontalAlignment.Right, tb.Columns[2].HorizontalAlignment);
            Assert.Equal(BlockItemTyp.Table, block.Items[0].Typ);

            // A spacer table with one zero-width column still spans the whole width.
            Table spacer = pd.CreateTable(1);
            spacer.Columns.Add("", "", 0, eHorizontalAlignment.Left, eVerticalAlignment.Center);
            Assert.Equal(1.0, spacer.Anteile()[0], 6);
        }
    }
}
