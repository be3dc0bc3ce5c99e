using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;
using dataCon;

namespace gamekz
{
    public class BoomCreater
    {
        /// <summary>
        /// Builds five entries, each with a 5-character tag cut from a new Guid, paired with the X
        /// columns 100, 200, 300, 400 and 500. The tags are random hex and may collide.
        /// </summary>
        public static boomEff createEff()
        {
            int itime = 0;
            boomEff be=new boomEff();
            be.effs = new List<string>();
            be.x = new List<int>();
            be.effs.Add(Guid.NewGuid().ToString().Substring(0,5));
            be.x.Add(itime += 100);
            be.effs.Add(Guid.NewGuid().ToString().Substring(0,5));
            be.x.Add(itime += 100);
            be.effs.Add(Guid.NewGuid().ToString().Substring(0,5));
            be.x.Add(itime += 100);
            be.effs.Add(Guid.NewGuid().ToString().Substring(0,5));
            be.x.Add(itime += 100);
            be.effs.Add(Guid.NewGuid().ToString().Substring(0,5));
            be.x.Add(itime += 100);
            return be;
        }
    }
}
