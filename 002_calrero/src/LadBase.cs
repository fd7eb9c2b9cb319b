/*
 * Draws one cell of a ladder diagram into a Graphics context and gives the editor helpers for
 * choosing element codes. Draw cleans the cell string, reads the element code from characters 1–2
 * and a state marker from character 3, then parses "type:data;" fields. It looks up the C name in
 * symtable to get an address and, for code 33, looks up the F/N number in the shared Functions
 * view. Codes below 17 are drawn as wire bitmasks, higher codes as contacts, coils, boxes and
 * function blocks whose text is placed by parrect. Next and Previous step through the codes
 * allowed for each diagram type in lads, and symtable must be assigned before any cell with fields
 * is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calrero 
{
	/// <summary>
	/// Класс элементов лестничной диаграммы.
	/// </summary>
	public class LadBase
	{
        /// <summary>
        /// Default font; Draw uses its own font parameter instead, so this field mainly serves as
        /// the base for bfont.
        /// </summary>
        private static Font font =  new Font("Lucida Console",8);
        /// <summary>
        /// Bold variant built from the static Lucida Console font, used for the single-letter block
        /// titles and function names whatever font Draw receives.
        /// </summary>
        private static Font bfont = new Font(font,FontStyle.Bold);
        /// <summary>
        /// Normal one-pixel wire pen; Draw switches to pen_on only for cells marked '!' when the
        /// tag is "D".
        /// </summary>
        private static Pen  pen_off = new Pen(Brushes.Black,1);  
        private static Pen  pen_err  = new Pen(Brushes.Red,1);  
        /// <summary>
        /// Three-pixel pen for live wires; element 22 insets its rectangle when this wider pen is
        /// in use.
        /// </summary>
        private static Pen  pen_on  = new Pen(Brushes.Blue,3);  
        /// <summary>
        /// Hatched brush behind specpen, used for selection guides, the separator inside function
        /// blocks and element 99.
        /// </summary>
        private static Brush specbr = new System.Drawing.Drawing2D.HatchBrush(HatchStyle.LightDownwardDiagonal,
            Color.LightSteelBlue, Color.White);
        /// <summary>
        /// Background for cells whose marker is '&lt;' or '&gt;'.
        /// </summary>
        private static Brush selbr = Brushes.LightGray;
        private static Brush errbr = Brushes.Red;        
        private static Brush parbrush = Brushes.Gray;        
        private static Pen specpen = new Pen(specbr, 1);
        /// <summary>
        /// Shared view of the Functions table, read once when the class is first used, so that
        /// table must already be loaded by then; Draw re-sorts it by "Fn" before every Find.
        /// </summary>
        private static System.Data.DataView dw = Fregat.dFunctions.Tables["Functions"].DefaultView;

        /// <summary>
        /// Таблица символов KAREL.
        /// </summary>
        public static SymbolTable symtable;
        /// <summary>
        /// Номера групп элементов для каждого типа звена лестничной диаграммы.
        /// </summary>
        public static int[][] lads = { new int[]{0,5,13,6,14}, new int[]{0,5,13,7,15,16,10,14,11,6,3},
                                         new int[]{0,5,20,21,22}, new int[]{0,5,30,31,32,33}
                                       };
        /// <summary>
        /// Default StringFormat shared by every rectangle-bounded DrawString call, so text wraps
        /// inside the parrect boxes.
        /// </summary>
        private static System.Drawing.StringFormat drawFormat = new System.Drawing.StringFormat();


        #region static methods

        /// <summary>
        /// Следующий элемент в группе.
        /// </summary>
        /// <param name="ltype">Тип лестничной диаграммы.</param>
        /// <param name="lnum">Предыдущий элемент.</param>
        /// <returns></returns>
        public static int Next(int ltype, int lnum)
        {
            
            // Linear search for lnum in the list for ltype; i ends at the match, or at Length if
            // there is none.
            int i;
            for (i=0; i<lads[ltype].Length; i++)
                if (lads[ltype][i] == lnum) break;
            // Step past the match and wrap to the start, so Next(0,13) gives 6 and Next(0,14)
            // gives 0. An unknown lnum also lands past the end and returns the first entry.
            i++;
            if (i>lads[ltype].Length-1) i = 0;
            return lads[ltype][i];
        }

        /// <summary>
        /// Предыдущий элемент в группе.
        /// </summary>
        /// <param name="ltype">Тип лестничной диаграммы.</param>
        /// <param name="lnum">Следующий элемент.</param>
        /// <returns></returns>
        public static int Previous(int ltype, int lnum)
        {
            // Same search as Next, but moving backwards through the list for ltype.
            int i;
            for (i=0; i<lads[ltype].Length; i++)
                if (lads[ltype][i] == lnum) break;
            // If lnum is not found, i is first clamped to the last index, so the decrement below
            // returns the second-to-last entry; for ltype 0 and an unknown code that is 6.
            if (i > lads[ltype].Length-1) i = lads[ltype].Length-1;
            i--;
            // Wrap from the first entry to the last, so Previous(0,0) gives 14.
            if (i<0) i = lads[ltype].Length-1;
            return lads[ltype][i];
        }
        #endregion

        /// <summary>
        /// Получение положения прямоугольника параметра или комментария внутри элемента лестничной диаграммы.
        /// </summary>
        /// <param name="rct">Прямоуг. элемента.</param>
        /// <param name="param">Код параметра.</param>
        /// <param name="nlad">Тип элемента.</param>
        /// <returns>Прямоугольник параметра.</returns>
        public static Rectangle parrect(Rectangle rct, string param, int nlad)
        {
            // All positions are taken relative to the cell's interior, which is inset one pixel on
            // every side.
            Rectangle ret = new Rectangle(0,0,0,0);
            int x = rct.X+1;
            int y = rct.Y+1;
            int w = rct.Width-2;
            int h = rct.Height-2;
            // breakt and circle match the block half-width n4 and rung offset n6 in Draw, so these
            // boxes line up with the lines drawn there.
            int breakt = 24;
            int step = 16;
            int circle = 24;            
            int hw = w / 2;
            int x_hw = x + hw;
            // step_2 is the rung line's y. Rows for N, R, S/1 and D/2 lie 16 pixels apart below
            // it, shifted up 6 so text centres on each input stub.
            int step_2 = y + circle;
            ret.X      = x;
            ret.Height = step - 1;
            ret.Width  = rct.Width - 2;
            // Block elements (31 and up) get narrow boxes that fit beside the block; for a
            // 100-wide cell that is 49-24-6 = 19 pixels, versus 98 for other elements.
            if (nlad > 30) ret.Width = hw - breakt - 6;
            switch (param)
            {
                case "C":
                    ret.Y      = y + 1;
                    break;
                // "A" is the address line under the name; the 12 and 32 offsets are the same ones
                // Draw applies when it moves from the name to the address.
                case "A":
                    if (nlad > 29)
                        ret.Y = y + 12;
                    else
                        ret.Y = y + 32;
                    break;
                // Worked example for a cell at (0,0) sized 100×120: y=1 and step_2=25, so N is at
                // 35, R at 51, S/1 at 67 and D/2 at 83, all at x=1.
                case "N":
                    ret.Y      = step_2 + step - 6;
                    break;
                case "R":
                    ret.Y      = step_2 + 2 * step - 6;
                    break;
                case "1":
                case "S":
                    ret.Y      = step_2 + 3 * step - 6;
                    break;
                case "2":
                case "D":
                    ret.Y      = step_2 + 4 * step - 6;
                    break;
                // Codes 3–7 sit in a right-hand column at x_hw+32; in the 100-wide example that is
                // 50+24+8 = 82. Codes 5–7 are output rows at step_2-4, +16 and +32.
                case "3":
                    ret.X      = x_hw + breakt + 8;
                    ret.Y      = step_2 + 3 * step - 6;
                    break;
                case "4":
                    ret.X      = x_hw + breakt + 8;
                    ret.Y      = step_2 + 4 * step - 6;
                    break;
                case "5":
                    ret.X      = x_hw + breakt + 8;
                    ret.Y      = step_2 - 4;
                    break;
                case "6":
                    ret.X      = x_hw + breakt + 8;
                    ret.Y      = step_2 + step - 4;
                    break;
                case "7":
                    ret.X      = x_hw + breakt + 8;
                    ret.Y      = step_2 + 2 * step - 4;
                    break;
                default:
                    // Any other code returns Rectangle.Empty, so text drawn into it gets no area.
                    ret = Rectangle.Empty;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Рисование элемента лестничной диаграммы.
        /// </summary>
        /// <param name="g">Графический контекст.</param>
        /// <param name="font">Шрифт.</param>
        /// <param name="backbrush">Кисть фона.</param>
        /// <param name="forebrush">Кисть текста.</param>
        /// <param name="ltype">Тип лестничной диаграммы.</param>
        /// <param name="s0">Код элемента.</param>
        /// <param name="x">X координата левого вернего угла.</param>
        /// <param name="y">Y координата левого вернего угла.</param>
        /// <param name="width">Ширина элемента.</param>
        /// <param name="height">Высота элемента.</param>
        /// <param name="tag">Флаг рисования значений канала прибора.</param>
        /// <param name="current">Номер выбранного элемента.</param>
        public static void Draw(Graphics g, Font font, Brush backbrush, Brush forebrush, int ltype, 
                        string s0, int x, int y, int width, int height, object tag, int current)
        {
            // Rct is the whole cell; parrect derives every text box from it.
            Rectangle Rct = new Rectangle(x, y, width, height);
            Rectangle AddRct = Rectangle.Empty;
            bool tag_on = false;
            // tag is compared through ToString, so it must not be null; only "D" turns on
            // live-value display.
            if (tag.ToString() == "D") tag_on = true;
            int radd = 0;
            // Backslashes are removed before any index is read, so they don't shift positions. A
            // code that is not numeric, or a string shorter than three characters, resets ss to
            // "%00    ", which draws as an empty cell with no fields.
            string ss = s0.Replace(@"\","");
            int n0 = 0;
            try
            {
                n0 = Convert.ToInt32(ss.Substring(1,2));
            } catch
            {
                ss = "%00    ";
            }
            
            Pen ppn = pen_off;
            int flsel = 0;
            Brush back_br = backbrush;
            // Character 3 is a marker. '!' draws in the live pen only when tag_on is set; '<' or
            // '>' shades the cell as selected; '*' marks the current symbol.
            if (ss.Length>3)
            {
                string pname = ss.Substring(3,1);
                switch (pname)
                {
                    case "!":
                        if (tag_on) ppn = pen_on;
                        break;
                    case "<":
                    case ">":
                        flsel = 2;
                        back_br = selbr;
                        break;
                    case "*":
                        flsel = 3;
                        break;
                }
            }
            // The background is filled one pixel taller than the cell so there is no gap where it
            // meets the next row.
            g.FillRectangle(back_br,x,y,width, height+1);
            g.Flush(System.Drawing.Drawing2D.FlushIntention.Flush);
            // текущий символ
            if (flsel == 3 || current == 3)
            {
                int cc_x = x + width/2;
                int cc_y = y + 24;
                g.FillEllipse(Brushes.LimeGreen, cc_x-11, cc_y-10, 21,21 );
                g.Flush(System.Drawing.Drawing2D.FlushIntention.Flush);
            }
            int ncom = n0;
            // Layout constants: n1 is the half-height of contact bars and of the crossover gap, n3
            // is half the contact gap (8 for ltype 3), n4 is the block half-width, n5 is the block
            // row step, and n6 is the rung's offset from the cell top.
            int n1 = 8;
            int n2 = 5;
            int n3 = 4;
            int n4 = 24;
            int n5 = 16;
            int n6 = 24;
            int nn = width / 2;
            if (ltype==3) n3 = 8;
            int n_nn = x + nn;
            int n_n = y + n6 + radd;
            string s1 = "";
            string s2 = "";
            string s3 = "";
            string s4 = "";
            string s5 = "";
            string s6 = "";
            string s7 = "";
            // Fields follow from character 3 as "type:data;" pairs, for example "C:name;N:5;"
            // gives s2="name" and s3="5". Later repeats of a type overwrite earlier ones, and
            // unknown types are appended whole to s1.
            if (ss.Length>4)
            {
                System.Text.RegularExpressions.Regex rxp = new System.Text.RegularExpressions.Regex(@"(?<type>\w+):(?<data>[^;]+);");
                System.Text.RegularExpressions.MatchCollection mtch = rxp.Matches(ss.Substring(3));
                int i;
                for (i=0; i<mtch.Count; i++)
                {
                    switch (mtch[i].Groups["type"].Value)
                    {
                        case "C" :
                            s2 = mtch[i].Groups["data"].Value;
                            break;
                        case "F" :
                        case "N" :
                            s3 = mtch[i].Groups["data"].Value;
                            break;
                        case "S" :
                            s4 = mtch[i].Groups["data"].Value;
                            break;
                        case "D" :
                            s5 = mtch[i].Groups["data"].Value;
                            break;
                        case "R" :
                            s6 = mtch[i].Groups["data"].Value;
                            break;
                        case "O" :
                            s1 = mtch[i].Groups["data"].Value;
                            break;
                        case "A" :
                         s7 = mtch[i].Groups["data"].Value;
                            break;
                        default :
                            s1 = s1+mtch[i].Value+"\n\r";
                            break;
                    }
                }
                // Addresses print in octal padded to five digits, for example 100 becomes "00144".
                // The colour is dark green below 1024, midnight blue below 2048 and red otherwise,
                // and -1 from the lookup prints as "???".
                Brush adrbrush = Brushes.Red;
                int adr = symtable.FindVariableAddressByName(s2);
                if (adr ==-1) 
                    s7 = "???";
                else
                {
                    s7 = Convert.ToString(adr,8).PadLeft(5,'0');
                    if (adr<1024) adrbrush = Brushes.DarkGreen;
                    else
                        if (adr<2048) adrbrush = Brushes.MidnightBlue;
                }
                if (s2!="")
                {
                    // Names and addresses are drawn only for codes above 19. The name box height
                    // comes from the measured text so that long names can wrap.
                    if (ncom>19)
                    {
                        SizeF sf = g.MeasureString(s2, font, Rct.Width-2);
                        AddRct = parrect(Rct, "C", n0);
                        AddRct.Height = Convert.ToInt32(sf.Height);
                        g.DrawString(s2, font, forebrush, AddRct, drawFormat);
                        if (ncom>29) AddRct.Offset(0,12);
                        else AddRct.Offset(0,32);
                        g.DrawString(s7, font, adrbrush, AddRct, drawFormat);
                        // A red "Двойной в/в" warning is drawn below the address when symtable
                        // reports the address; code 30 places it 24 pixels lower and other codes
                        // 36.
                        if (symtable.IsAddressTwoIO(adr))
                        {
                            if (ncom==30) AddRct.Offset(0,24);
                            else
                                AddRct.Offset(0,36);
                            g.DrawString("Двойной в/в", font,
                                Brushes.Red, AddRct, drawFormat);
                        }
                    }
                }
                else
                    if (ltype >1 && ncom>16) 
                    g.DrawString("???", font, errbr, x, y);
            }
            else
                if (ltype >1 && ncom>16) 
                g.DrawString("???", font, errbr, x, y);
            string s_uslov = "";
            string s_in = "";
            string s_out = "";
            string s_funcname = "";
            // An empty function number defaults to "0". If the value is not numeric, the catch
            // below leaves nfun at -1 and no function data is shown.
            if (s3 == "") s3 = "0";
            if (ncom==33)
            {
                dw.Sort = "Fn";
                int  nfun = -1;
                try
                {
                    nfun = dw.Find(Convert.ToInt32(s3));
                }
                catch{}
                if (nfun>-1)
                {
                    // Outbits gives one output per character. From each of the four parameter
                    // columns only the first letter is kept, and later that letter chooses s4, s5
                    // or s6 as the value to show.
                    s_uslov = (string) dw[nfun]["Outbits"];
                    string sss = (string)dw[nfun]["Inparams0"];
                    if (sss.Length>0) s_in += sss.Substring(0,1);
                    sss = (string)dw[nfun]["Inparams1"];
                    if (sss.Length>0) s_in += sss.Substring(0,1);
                    sss = (string)dw[nfun]["Outparams0"];
                    if (sss.Length>0) s_out += sss.Substring(0,1);
                    sss = (string)dw[nfun]["Outparams1"];
                    if (sss.Length>0) s_out += sss.Substring(0,1);
                    s_funcname = (string) dw[nfun]["Name"];
                }
            }
            // In selected or current cells, hatched guides are drawn: for ltype 2 code 0 a hatched
            // rung with grey arrowhead strokes, for ltype 1 a full hatched cross.
            if (flsel!=0)
            {
                if (ltype == 2)
                {
                    if (ncom==0)
                    {
                        g.DrawLine(specpen, x, n_n, n_nn+n3, n_n);
                        g.DrawLine(Pens.LightGray,n_nn, n_n-n3,n_nn+n3, n_n);
                        g.DrawLine(Pens.LightGray,n_nn, n_n+n3, n_nn+n3, n_n);
                    }
                }
                else
                    if (ltype == 1)
                {
                    g.DrawLine(specpen,x,n_n,x+width-1,n_n);
                    g.DrawLine(specpen,n_nn,y,n_nn,y+height-1);
                }
            }
            // Codes below 17 are wire bitmasks: 1 is the left half of the rung, 4 the right half,
            // 2 the line up from the rung and 8 the line down from it. So 5 is a straight wire and
            // 13 a tee going down.
            if (ncom<17)
            {
                if ((ncom & 1)== 1) 
                {
                    g.DrawLine(ppn,x,n_n,x+nn,n_n);
                }
                if ((ncom & 4)== 4) 
                {
                    g.DrawLine(ppn,x+nn,n_n,x+width,n_n);
                }
                if ((ncom & 2)== 2) 
                {
                    g.DrawLine(ppn,x+nn,y,x+nn,n_n);
                }
                if ((ncom & 8)== 8)
                {
                    g.DrawLine(ppn,x+nn,n_n,x+nn,y+height);
                }
                // Code 16 is a crossing: the vertical line breaks n1 pixels above and below the
                // rung, and a half-circle arc hops over the horizontal line.
                if (ncom==16)
                {
                    g.DrawLine(ppn,x+nn,y,x+nn,n_n-n1);
                    g.DrawLine(ppn,x+nn,n_n+n1,x+nn,y+height);
                    g.DrawLine(ppn,x,n_n,x+width,n_n);
                    g.DrawArc(ppn,n_nn-n2+3,n_n-n1,n2*2-6,n1*2,90,180);
                }
            }
            else
            {
                switch (ncom)
                {   
                    // Contact shape: two vertical bars n3 pixels either side of centre, with the
                    // rung wire stopping at each bar.
                    case 20 :
                        g.DrawLine(ppn,x,n_n,n_nn-n3,n_n);
                        g.DrawLine(ppn,n_nn+n3-1,n_n,x+width,n_n);
                        g.DrawLine(ppn,n_nn-n3,n_n-n1,n_nn-n3,n_n+n1);
                        g.DrawLine(ppn,n_nn+n3-1,n_n-n1,n_nn+n3-1,n_n+n1);
                        break;
                    // Same contact as 20, with a diagonal stroke between the bars.
                    case 21 :
                        g.DrawLine(ppn,n_nn-n2+2,n_n+n1,n_nn+n2-3,n_n-n1);
                        g.DrawLine(ppn,x,n_n,n_nn-n3,n_n);
                        g.DrawLine(ppn,n_nn+n3-1,n_n,x+width,n_n);
                        g.DrawLine(ppn,n_nn-n3,n_n-n1,n_nn-n3,n_n+n1);
                        g.DrawLine(ppn,n_nn+n3-1,n_n-n1,n_nn+n3-1,n_n+n1);
                        break;
                    case 22 :
                        // With the 3-pixel pen the rectangle is inset so the wide stroke stays
                        // inside the filled cell.
                        if (ppn.Width==1) g.DrawRectangle(ppn,x,y,width-1,height-1);
                        else g.DrawRectangle(ppn,x+1,y+1,width-3,height-3);
                        break;
                    // Coil: the wire runs to the circle's left edge, and two 100-degree arcs of a
                    // 30-pixel circle form the opening and closing curves.
                    case 30 :
                        int circx = x +width/2;
                        int circy = y + height/2;
                        g.DrawLine(ppn,x,n_n,circx-15, n_n);
                        g.DrawArc(ppn,circx-15,circy-13,30,30,130,100);
                        g.DrawArc(ppn,circx-15,circy-13,30,30,310,100);
                        break;
                    // Block 31 is 48 wide and 32 tall, with E and N inputs and one output stub.
                    // Its output label is the name plus 1, and its N value gets ":"+s1 appended
                    // when live values are shown.
                    case 31 :
                        g.DrawLine(ppn,x,n_n,n_nn-n4,n_n);
                        g.DrawLine(ppn,n_nn-n4-8,n_n+n5,n_nn-n4,n_n+n5);
                        g.DrawLine(ppn,n_nn+n4,n_n,n_nn+n4+8,n_n);
                        g.DrawString(s2+"+1", font,parbrush, parrect(Rct,"5",n0), drawFormat);
                        g.DrawRectangle(ppn,n_nn-n4,n_n-n5/2-1,n4*2,n5*2);
                        g.DrawString("E", font, forebrush, n_nn-n4, n_n-4);
                        g.DrawString("T", bfont, forebrush, n_nn-4, n_n-n5/2+2);
                        AddRct = parrect(Rct,"N",n0);
                        // The N box is cleared to the cell background first, so the value drawn
                        // over it stays readable.
                        g.FillRectangle(back_br, AddRct);
                        if (tag_on) s3 = s3 + ":" + s1;
                        g.DrawString(s3, font, forebrush, AddRct, drawFormat);
                        g.DrawString("N", font 
                            , forebrush, n_nn-n4, n_n+n5-4);
                        g.DrawString(">", font 
                            , parbrush, n_nn+n4-10, n_n-n5/2+4);
                        break;
                   // Block 32 is like 31 but 48 tall with an extra R input. The output is labelled
                   // name+2 and the R row name+1.
                   case 32 :
                        g.DrawLine(ppn,x,n_n,n_nn-n4,n_n);
                        g.DrawLine(ppn,n_nn-n4-8,n_n+n5,n_nn-n4,n_n+n5);
                        g.DrawLine(ppn,n_nn-n4-8,n_n+n5*2,n_nn-n4,n_n+n5*2);
                        g.DrawLine(ppn,n_nn+n4,n_n,n_nn+n4+8,n_n);
                        g.DrawString(s2+"+2", font,parbrush, parrect(Rct,"5",n0), drawFormat);
                        g.DrawRectangle(ppn,n_nn-n4,n_n-n5/2-1,n4*2,n5*3);
                        g.DrawString("E", font, forebrush, n_nn-n4, n_n-4);
                        g.DrawString("С", bfont, forebrush, n_nn-4, n_n-n5/2+2);
                        AddRct = parrect(Rct,"N",n0);
                        g.FillRectangle(back_br, AddRct);
                        if (tag_on) s3 = s3 + ":" + s1;
                        g.DrawString(s3, font, forebrush, AddRct, drawFormat);
                        g.DrawString("N", font, forebrush, n_nn-n4, n_n+n5-4);
                        AddRct = parrect(Rct,"R",n0);
                        g.DrawString(s2+"+1", font, parbrush, AddRct, drawFormat);
                        g.DrawString("R", font, parbrush, n_nn-n4, n_n+n5*2-4);
                        g.DrawString(">", font 
                            , parbrush, n_nn+n4-10, n_n-n5/2+4);
                        break;
                    case 33 :
                        // Function block: its height is five rows and its inputs, outputs and
                        // title come from the Functions row found above; with no row only E, N and
                        // the frame are drawn.
                        g.DrawLine(ppn,x,n_n,n_nn-n4,n_n);
                        g.DrawLine(ppn,n_nn-n4-8,n_n+n5,n_nn-n4,n_n+n5);
                        g.DrawString("E", font, forebrush, n_nn-n4, n_n-4);
                        AddRct = parrect(Rct,"N",n0);
                        g.FillRectangle(back_br, AddRct);
                        g.DrawString(s3, font, forebrush, AddRct, drawFormat);
                        g.DrawString("N", font, forebrush, n_nn-n4, n_n+n5-4);
                        g.DrawString("F", bfont, forebrush, n_nn-4, n_n-n5/2+2);
                        g.DrawString(s_funcname, bfont, forebrush, n_nn-n4, y+4);
                        int i;
                        // Each Outbits letter gets an output stub one row lower and a label
                        // name+i+1 in parrect codes 5, 6 and so on.
                        for (i=0; i< s_uslov.Length; i++)
                        {
                            g.DrawLine(ppn,n_nn+n4,n_n+n5*i,n_nn+n4+8,n_n+n5*i);
                            g.DrawString(s_uslov.Substring(i,1), font, forebrush, n_nn+n4-10, n_n+n5*i-4);
                            g.DrawString(s2+"+"+Convert.ToString(i+1), font, parbrush,
                                parrect(Rct, Convert.ToString(i+5),n0), drawFormat);
                        }
                        // Parameter inputs begin three rows below the rung and use parrect codes 1
                        // and 2; S, D and R show the s4, s5 and s6 field values.
                        for (i=0; i< s_in.Length; i++)
                        {
                            AddRct = parrect(Rct,Convert.ToString(i+1),n0);
                            g.FillRectangle(back_br, AddRct);
                            g.DrawLine(ppn,n_nn-n4-8,n_n+n5*(i+3),n_nn-n4,n_n+n5*(i+3));
                            g.DrawString(s_in.Substring(i,1),font, forebrush, n_nn-n4, n_n+n5*(i+3)-4);
                            string ss_in = "";
                            switch (s_in.Substring(i,1))
                            {
                                case "S" :
                                    ss_in = s4;
                                    break;
                                case "D" :
                                    ss_in = s5;
                                    break;
                                case "R" :
                                    ss_in = s6;
                                    break;
                            }
                            g.DrawString(ss_in, font, forebrush, AddRct,drawFormat);
                        }
                        for (i=0; i< s_out.Length; i++)
                        {
                            // Parameter outputs use the same rows as the inputs on the right side
                            // (parrect codes 3 and 4) and are drawn at the box's top-left corner
                            // without wrapping.
                            AddRct = parrect(Rct,Convert.ToString(i+3),n0);
                            g.FillRectangle(back_br, AddRct);
                            g.DrawLine(ppn,n_nn+n4,n_n+n5*(i+3),n_nn+n4+8,n_n+n5*(i+3));
                            g.DrawString(s_out.Substring(i,1), font, forebrush, n_nn+n4-10, n_n+n5*(i+3)-4);
                            string ss_out = "";
                            switch (s_out.Substring(i,1))
                            {
                                case "S" :
                                    ss_out = s4;
                                    break;
                                case "D" :
                                    ss_out = s5;
                                    break;
                                case "R" :
                                    ss_out = s6;
                                    break;
                            }
                            g.DrawString(ss_out, font, forebrush, AddRct.Location);
                        }
                        g.DrawRectangle(ppn,n_nn-n4,n_n-n5/2-1,n4*2,n5*5);
                        // A hatched line across the block two and a half rows down separates the
                        // output bits from the parameter rows.
                        g.DrawLine(specpen,n_nn-n4,n_n+n5*2+8,n_nn+n4,n_n+n5*2+8);
                        break;
                    case 99 :
                    	// Code 99 is drawn only as a hatched horizontal rung line.
                    	g.DrawLine(specpen,x,n_n,x+width,n_n);
                        break;
                }
            }
            // The final flush sends all pending drawing for this cell to the device before
            // returning.
            g.Flush();
        }
    }
}
