/*
 * Gates database connections, substitution-cipher calls and password helper calls behind a
 * date-derived token. Each public method first passes its gid to CheckCompatible, which accepts
 * only a token built from today's or yesterday's local date. On a mismatch or any exception the
 * method returns null, an empty string or false instead of throwing. Connection secrets are
 * recovered at call time by decrypting embedded strings with a default SubstitutionCipher. No
 * state is kept between calls, so the methods may be called in any order.
 */
using Mibelix.Banco.Db;
using System;

public class ElveRen
{
    public ElveRen()
    {
    }
    /// <summary>
    /// Opens a Connection to DbPath using the value from GetDbPwd. The while(true) loop runs at
    /// most once because every path breaks, so it only provides a single exit point. The result
    /// stays null when the token check fails or when GetDbPwd or the Connection constructor throws.
    /// </summary>
    public Connection OpenConn(string DbPath = "", string gid = "")
    {
      Connection result = null;
      while (true)
      {
        try
        {
          if (!CheckCompatible(gid))
          {
            break;
          }
          // GetDbPwd runs before the constructor, so a decryption failure is also caught below and
          // yields null.
          result = new Connection(DbPath, GetDbPwd());
          break;
        }
        catch (Exception)
        {
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Same flow as OpenConn, but the second constructor argument is the string decrypted by getGid
    /// rather than by GetDbPwd.
    /// </summary>
    public Connection OpenUserDb(string DbPath = "", string gid = "")
    {
      Connection result = null;
      while (true)
      {
        try
        {
          if (!CheckCompatible(gid))
          {
            break;
          }
          result = new Connection(DbPath, getGid());
          break;
        }
        catch (Exception)
        {
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Same as OpenUserDb except that a third argument, false, is passed to the Connection
    /// constructor. Callers must check for null, since every failure is swallowed.
    /// </summary>
    public Connection OpenADOConn(string DbPath = "", string gid = "")
    {
      Connection result = null;
      while (true)
      {
        try
        {
          if (!CheckCompatible(gid))
          {
            break;
          }
          result = new Connection(DbPath, getGid(), false);
          break;
        }
        catch (Exception)
        {
          break;
        }
      }
      return result;
    }

    /// <summary>
    /// Decrypts with a fresh default SubstitutionCipher, so the result depends only on the
    /// constructor's Key and Offset. Returns an empty string when the token is rejected or
    /// decryption throws, which callers cannot tell apart from an empty plaintext.
    /// </summary>
    public string SubDecrypt(string ciphertext, string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          SubstitutionCipher cipher = new SubstitutionCipher();
          return cipher.Decrypt(ciphertext);
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    /// <summary>
    /// Overload taking a caller-supplied key: from becomes Offset and til becomes MaxChar.
    /// Encryption and decryption must use the same key and from, since Decrypt adds Offset to each
    /// character's position in Key. For example, with key "XYZ" and from 65, SubEncrypt maps 'B'
    /// (66 - 65 = index 1) to 'Y', and this overload maps 'Y' back to 1 + 65 = 'B'.
    /// </summary>
    public string SubDecrypt(string ciphertext, string key, int from, int til, string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          SubstitutionCipher cipher = new SubstitutionCipher();
          cipher.Key = key;
          cipher.Offset = from;
          cipher.MaxChar = til;
          return cipher.Decrypt(ciphertext);
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    /// <summary>
    /// Counterpart of the one-argument SubDecrypt. Characters whose code minus Offset falls outside
    /// Key are copied through unchanged.
    /// </summary>
    public string SubEncrypt(string plaintext, string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          SubstitutionCipher cipher = new SubstitutionCipher();
          return cipher.Encrypt(plaintext);
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    /// <summary>
    /// Mirror of the keyed SubDecrypt overload. Pass identical key and from values to both for a
    /// round trip.
    /// </summary>
    public string SubEncrypt(string plaintext, string key, int from, int til, string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          SubstitutionCipher cipher = new SubstitutionCipher();
          cipher.Key = key;
          cipher.Offset = from;
          cipher.MaxChar = til;
          return cipher.Encrypt(plaintext);
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    /// <summary>
    /// Token-gated wrapper around PasswordHelper.CheckPwd. False is returned both for a rejected
    /// token and for any exception, so false does not prove the password is wrong.
    /// </summary>
    public bool acCheckPwd(string pwd, string combined, string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          return PasswordHelper.CheckPwd(pwd, combined);
        }
      }
      catch (Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// This and the following ac-prefixed wrappers share one pattern: they forward to
    /// PasswordHelper only after CheckCompatible succeeds, and map any failure to an empty string
    /// or false.
    /// </summary>
    public string acCombinePwdAndKey(string pwd, string key, string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          return PasswordHelper.CombinePwdAndKey(pwd, key);
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    public string acExtractKey(string combined, string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          return PasswordHelper.ExtractKey(combined);
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    public string acGetUniqueKey(string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          return PasswordHelper.GetUniqueKey();
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    public bool acPwdExists(string combined, string gid = "")
    {
      try
      {
        if (CheckCompatible(gid))
        {
          return PasswordHelper.CombinedPwdExists(combined);
        }
      }
      catch (Exception)
      {
      }
      return false;
    }

    /// <summary>
    /// Returns a fixed string and ignores ID. It performs no token check.
    /// </summary>
    public string Test(string ID)
    {
      string value = "67q279";
      return value;
    }

    /// <summary>
    /// Recovers the value passed to Connection in OpenConn by decrypting the embedded string with
    /// the default cipher. The string must stay character-for-character identical and the default
    /// Key and Offset unchanged, or OpenConn will pass a different value.
    /// </summary>
    private string GetDbPwd()
    {
      SubstitutionCipher cipher = new SubstitutionCipher();
      string text = "Z60c#P9[z80l3(53f9x309g30u406}10J40%20k50-308660(5G209810f1s209b3-40q608c70M502610v406;3P5}80+308v30f9}0/205s10f1d10E30j705c10}608q50q912806~70C2006508q20%90b0}40~20k8s3v406;912r806408s202G3Z40+506~2022j4}80d20/40T20H40:40u602660o710H40~20u508i60<20p301640V30n20T60y10p30W30c5-40u60Z30}50V70<40`20A9[20+40l40>80n20I40`40^20m20b20a80d?;2t706>9{2a904605F2b202a30-30m506-20T70&2&9f80V20q50I8j80W20u30l30c80@40u70D3a8x40#302w50h70u20I60>80g20C50L20%40`30-51530V20q40c80e40T20H40%40c5}40a604:50g403k9e3<80r6[1{4&20p70^50T40z20u40`20g20@80k50x20z20B90u30a80|70m70z4:50b30x50M30:30k40~20q}t40q30b40#80n50^2809(6e40?20d20n20q90g50v40t40$70S51~0O932d30]30`20}80?20+S}40@j][B40>90?20]20303k40W905^0N0I2{0s40J5E%2/402v40%40y304s40u2N0x20&30g30B80:40w20A20,70p0h40#30r407010B5D?130728150X9z50I30k20t20O9s40@20c@702a8403q60E20q30q50Q9E0Z2g30z302N90g40$20?20?70j10R10,3/70M50q30y40c30v403{70q120c60B301~2$50/50q9d3p9h40(20I50j40&20`30L408130O2-50%20q30C#L8I3[705%70>30*90@20y80A20k40,30p3o90,50?50G50&40=50K30&20h6x60l20$1R50l30m20S40J304p801x60k60q307g90-70I40>30z20)5h90[30%2-50v30^@I40A20?3X}+40r40z20-60$3{@50L20O808C80F20M904x20o40$40c20l3g40n3k?807155m30%20(60H30<404O50840p208P407e80y10w50n30A40e40W50A40|$3330y20n305%40h407050<30O407=30J30/70q6#20-40L80}30B30=301c40(80q902?90P20k20B0+2u704@30>40;60*2$20F2q90830K40@603i50k20c~602e20L9&30D20b40Y4K701C90|40G6/2%90%40d302o40040@3t70V2o70Y20R2-20R%r30)20U801<50=30,20y70D40$20u40i30&60w50R80C20&20m80`50F70z20#80;50k50^80M30K206!1P40C80&20u30{30J40F50R308f806,20!40}80R40/50r90>Y|40i90p402S50#30850g40-20&30`40L`23005520h304L402e[j30@304s050x8p30`v0%9#40|s60/2D30j50y20:3&40O30<202~80t4s30j9Q3}~80a90)20>50O6?406h1L7070{x30~o}30p4&20k20#405!1@30800Q70L20N50$40}2040W60w40h5N60~30)50s50V40)302_40v202u40^30y601~40~20R20P20#80R20?50[901?4w2q30^40E90<20@20Q5%20B20=60|602B406==50U30a705C20!2-50,e=60q4%403260Y40n60|30L50=5H20D40S0L2290x20p301+502I80}2N40j50/40!40~1W2k20y20Y}f0I20/2C50X40F50r2120,4n70^20ib308<80>30`70!40+20<80~20I3+906d40(50c50B3m30W40,20h40a6`30*30580q90b0M20<20w50J8j60!20k60L6[30(r;30*2eY30H30@401&30k40H5I40w%p20@5Q60$20A20O6*n;Z203W30=5-40(30$20$4l20,20X30{308K701d90^20E90E20B2J2{20u7&502<~30?20q20z20/50C50m5o20u404`20!612}90%7T20u6|30g30!20w40<80$20u20[801$80N60b40g`O20{20n30L30H4y806|30}30T2u20-70C80`20C30h60/5J30y80o40!20q80V8c40|50` 2A1!70G50$30h20l70!70&60h70#90n20w0660|30t20406&30^20z404b20C3}30q90z402K405?O5d60<70&20&30t407&#30!5R90m30`40D20y402A20!50X760r2;50]60c70s50y903)20@90s30%60840x20P90h{30}20S40}5g40?9`40p40<20-30=~20I20730k40W40Q40N906&40&20O40k30b30=2+40e20Y304d5c604g#20c10d50p40/40}30x30]20=202j50,%e30$2%30r5n50k50e40!90M5{30D580Y5日50K50P30@508[90[6X30s30%20b50F5U602E50h609$40w~80m60k;;50I50x30}20=50k#50!30b10~5ｵ40y5''408(羲60冊70{70lA|50z90018b802{07$30{04:02'30L0Q30*50&30500320H341LI10q50)70(60^30n06(30E10)$607^604&;G40d5r70u40e60',40H60Y20Y10k107Wｸ10M80w6`30v40R6p40N40d60dg80~60b(1205707_209I[905<10g30@30@20&3q30^50Z40!80S8<20}4y20q109V60&2y40b4,20%40x5v303+60}30t40H40m50].20@0)40I20,90,80t305?50U50b@&402i50w340370L806}K50q70g904$10U1805+;80B10c20a90001505T0$40@10^70h107D~80{s^40;408y2~20m30@e+20|40,30k3-Az#20m30.30Q60h1q90g70e7I3,4X8090n20l8Z80?30*503+380x40y?!30]30N50H1Y30t0t5Y40V1g60v406c20:30<20E40D409-406120u20d20_40@60)40-304d30f20!404;40p8g30v904l40|201^20@30w5{30T50_0`r.30H20|70>03008p20,30T8$50#r30z303940m1`50m1m1n4G305}40;90C1B807**40M10:20~90s20`30n807V9%602P2x20^304Z50-20i1H808.50S6,50e30W50l403=40@50M20U90Z10R40L303O40g704A30\"605V40,20E0O20%50i40!I80a10-10[|\"50D40`90M502H50I40h907l305={30C60H40$20m40k40x30^20X3Y402c201P20m60N4i10<30M70710/90_50/20 0U20b60|30(5z30U50810450h10V30~50`20&30G60C80P70K803m30y20m{20~40*308=604+60}40O40!505a40d30$90n40k50q30r3z20)20U20I30P80&50H30p70K0D2&4I0P501120n40)20m30|30^60<40y0&40A604n501.40z4}305+30T20`80<70&50`20(4.509#50w60c409b80I806N409G90q4;40j20g4d404M30/2g20$20L401C60K407020Y20A30$507Z101040s0p305D50#2,909,50Y50#4920B3q40i30t207040$30f50k501)707s30b30W40n405-40[4z409080|305{30o10g80~303Q30D20i20d409w30I20L20H3v90K10_20g5$40m20,20s60j30S30K40D40!2,1020;606/30O108}00l30>303[30j307)40^10H900y30k508o80I40X5@20#50z30x5+806/40<30f`40}208)30X4,6Z8`903<30k305l30o20'20y905U20807!301m20~20<40&403p602Y30 1~90m90X70}20{504=304`402A40C20u40m1o405;J40l30Y50Y40B20{80X803~20 8-30C20&403$70Q70Q50K30y90A407$20`30M20c40q30%20q60N70a90F30p90_40a20q401D602{90}50S40g908001n707!}607h40&30*40b30040Q70:40?20o400%602K40h40##10^701$40c802}30k20P5:502(90X20j90X50R20`30}403_20d20F40S80{2P303/60N20n40t3 80[802D303y30t604,403?1R50330:`40Q80050|204I30&401`409>120p60c30k30w20n407A30n20/90x20A60-4j406,o50u50?40,20S70s503@10$30z20a80F20I30v20{80!40L30.20L30>4R901&3P20=30l202h90a802!40[30O20j30<4~20l50t30I30040F90c20P70+70w20^60b405T90P50a30%204%30X20?30%30830_20c30[20J30l50o2*50e20M90Z40]50!2z40=30^40l80s3n30w40m50t703E|c20r2556406l3&2%90B302a60$20~40s20}50y20|80q3G30~207/3W50\"20i7(50S30,60H30C602K20{30j50J90s14p1e20q102e40f20n20y203f0\"40&9A80l003X20l303v30{70,80l100/50m208?3$803505H50?4g603?30t50y80RY30C30h601230r2#40$70>2t50E50N40q1q20f30a50P80v4@|20~603]20ｷ60&4_307)90@20{30)50{903+20E406]2+20y1&40:4!40~20-40o20k40D0[502V30C35y186}40w#304B20.602_30#50Z409&80<8o20{90}20T301Z30n3H20/20{202_403k402n20x~70|40Z70L20d30E60(50L3O3Q30y70}80c60@40Q210a20@3&409[40B1>30D50B20z404p70x20>30F608T50,30W90U50#20_30p30O2W4v903Y20320:3*1K20y1U30?80750i0q20<0G1-40d30j20x403G0x50Q30&90?40D0T90?404x90=90N0X90*30d30e2(20|0-20}40%60)20?r]10m40g101E904h707O20v330:502~20660z50)qP20/20o201W70V30m60x1i30O201c@20`806:20/30[30:202}0%40{206,20O2}30,20G30809;40!40w501~20J0l40z30I2=2208A30K30,20W502B60Y30*30`607x2o10{30D50+N30n60820S203H30>60$20S}W20[30z20v30130h606x#30d900o10h30k20-Z208030/40W904(20n403n20#30M3{108730#2_0b30X803T10*20$402T408f507L$em904$30<8o10+20L708n9=20p4_30d704H20y30n20}504!701l20s203t204i20C30[20>508d402[409106320I305t40@20K40;60`907q30t804>20-2W30,9!50@603!40x50X50}20d2N20c90P20F30J50#50b40)30y205R50<30q40490A408%30l30F40t407k50#405,20]30@40K20w503l30w506p?0t60%302A50Y20&15/306'40v8E40~409 8640A604L30Q40/305u40u2I50<607A407j^409a40x50#20W30830{40'20x20k40V20,50 30i80#2$20Q30*30)20q204s2<5107\"50@403j40y50^60Y4b30k50_30~502(40;30H40X10U5:60@1W30Y20@30J20t5|402`20o30{20:40,30F20X507$20b20<80@40H30J30K20H40g30F201S20!90y10s30e80{20X30I9C205k301f10t103K30>303L303K80L50V50O20[30u10C40<40a40~802{4*~20|20W40y20&2n90}40l80M502B403Q504012r405了物品{606f30G403*504s30Q60*20@4v803Lq9可21\":30a#J603'40Z40p305h405=30[1?40{208,30b90=50|30(|&40?205n20&30!40?30>50i1&20L1X20}20#20{30<80<50~20R80=20R404A30T20_40<40k907W80@40.20c30n0D2%20?40O1S10<10~609S1^30o20~40v4q603Z403O50/20?2%50K40x808O30s30G40{20#}7&205^30c\"2)8U20H30c50#20{@O9N20q60P10@20p90a60q30X80[40w80$305!60|20h同败VR80o303a20P0G30]30;30R20E20d40v40@5S;410G9K401s7(50J408f7%50'20[7A2430/90K6¥0^50Q9小3j50.70y3y0m3[80$50{0u405UD403q80d60f2<0m8s6b8u407[20g40Z80`20F30u301V80t404`50/1T40N30B5}20900I50H40h30<50W20}20k20f30!40A20$30h903-[40/30X40i60x30~80q20v20v901O509g30q50Z20c20i50b40s40@20E30X3W40805(40h20(50x30b401J20Z401W10F90<10r60<20M50q40";
      return cipher.Decrypt(text);
    }

    /// <summary>
    /// Decrypts a second embedded string the same way. OpenUserDb and OpenADOConn pass the result
    /// to Connection, so the same dependence on the default cipher settings applies.
    /// </summary>
    private string getGid()
    {
      SubstitutionCipher cipher = new SubstitutionCipher();
      string text = "Z60c#P9[z80l3(53f9x309g30u406}10J40%20k50-308660(5G209810f1s209b30?40-^305V30j40^50i40)30,60Y20q50w5S50'30y301!408m40m40O8I8W30x309#40e2e30V80s90h40M4b7G209;h20W40R60#40|20v404`#208p5c80T20n402&@y1D8O20d40F30q50V40^20z201L50#40_205&40)20y40L20?40N308a50h20}40n40x50{30&20/20k40s305A602230j40F90^40>30?30K40/508<80R20c50d90p50s20q40C6z40\\0Q2603+30&602+50=30c90+30r20w303t501k30t40F30r6.50t10=30$4s70{6e20t40t20O807i20s50B90E20<2t2P50j80p501,30j30z20{70e1|807l40o30l20Q20e80!40{802m20t30L70q0[90p90#6-40#6|207L206y304n40.40+20q×?808k202.20+3x10S30]30C20p30H20m402930V30<20o20&50+20}20q40@30U40r20z50##P40D3_30l4Q7_30!50x20}603C50]40y50c70_30*50y402}40'20";
      return cipher.Decrypt(text);
    }

    /// <summary>
    /// Accepts gid only if it equals one of two concatenations: today's year, month and day
    /// interleaved with one set of literals, or yesterday's date interleaved with a different set.
    /// Both use DateTime.Today, so the check follows the machine's local date. The yesterday form
    /// lets a token built just before midnight still pass shortly after.
    /// </summary>
    private bool CheckCompatible(string gid)
    {
      DateTime today = DateTime.Today;
      // Month and day come from int.ToString, so they are not zero-padded. Month 3 contributes
      // "3", not "03", and the caller must build the token the same way.
      bool flag = gid == string.Concat(new string[]
      {
        today.Year.ToString(),
        "1l45",
        today.Month.ToString(),
        "67u279",
        today.Day.ToString(),
        "a6aj"
      });
      bool result;
      if (flag)
      {
        result = true;
      }
      else
      {
        // AddDays steps back from local today, so on the first of a month this moves into the
        // previous month, and on the first of January into the previous year.
        DateTime dateTime = DateTime.Today.AddDays(-1.0);
        flag = (gid == string.Concat(new string[]
        {
          dateTime.Year.ToString(),
          "gcc15",
          dateTime.Month.ToString(),
          "67q279",
          dateTime.Day.ToString(),
          "39Mk"
        }));
        if (flag)
        {
          result = true;
        }
        else
        {
          result = false;
        }
      }
      return result;
    }
}
