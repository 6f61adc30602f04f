/*
 * Supplies per-model limits for motors with or without a blower kit, from fixed tables keyed by
 * fragments of the node's customer model number. Each node-based method reads the
 * PartNumber parameter and reduces it with PartNumberParser: CoreAndPowerKey for the
 * with-blower tables and RmsSlowTc, Core for the without-blower table. It then looks that key up.
 * A missing parameter or an unmatched key gives 0 from the with-blower limit methods and null from
 * the others, so callers must test for those values. The tables are filled once, when the class is
 * first used, and no method changes them afterwards.
 */
using System;
using System.Collections.Generic;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Utilities.Logging;
using Syraren.Utilities.MvvmToolKit;
using sFndCLIWrapper;

namespace Syraren.Applications.ClearView.Model.Helpers
{
    /// <summary>
    /// Every member is static and only reads the dictionaries after they are built, so several
    /// threads may call these methods at once; each result depends only on the node's parameters at
    /// the moment of the call.
    /// </summary>
    public static class BlowerKitHelper
    {
        /// <summary>
        /// Slow RMS limits for blower-equipped models, keyed by CoreAndPowerKey; for example a key
        /// of "3446P" gives 12.7 and "3411S" gives 6. Its key set must stay identical to
        /// OverTempMaxWithBlower's, because CanHaveBlower requires the key in both. A duplicate key
        /// in any of these initializers makes Dictionary.Add throw, which fails the class's static
        /// initialization and every later use of it.
        /// </summary>
        private static readonly Dictionary<string, double> RmsSlowLimit = new Dictionary<string, double>
        {
            //WITH BLOWERS
            //23X1 & 24X1 Stator... 
            //36X1 & 34X6 & 34X3 Stator
            //#.#REV, #.#AMP
            {"3446P", 12.7d}, // 600WSK24_3
            {"3446F", 12.7d}, // 600WSK34_3
            {"3446D", 15.8d}, // 750WSK34_3
            {"3446J", 15.8d}, // 750WSK55_3
            {"3441S", 7.1d }, //1000WSK24_3
            {"3441H", 7.1d }, //1000WSK34_3

            //23X6 & 24X6 Stator...
            //36X6 & 34X6 & 34X3 Stator
            {"3436P", 13.4d }, // 600WSK24_6
            {"3436F", 13.4d }, // 600WSK34_6
            {"3436D", 15.8d }, // 750WSK34_6
            {"3436J", 15.8d }, // 750WSK55_6
            {"3432S", 7.6d  }, //1000WSK24_6
            {"3432H", 7.6d  }, //1000WSK34_6

            //26X1 & 25X1 Stator...
            //36X1 & 34X6 & 34X3 Stator
            {"3426P", 12.6d }, // 600WSK25_3
            {"3426F", 12.6d }, // 600WSK35_3
            {"3426D", 15.6d }, // 750WSK35_3
            {"3426J", 15.6d }, // 750WSK55_3
            {"3421S", 7d    }, //1000WSK25_3 
            {"3421H", 7d    }, //1000WSK35_3 

            //26X6 & 25X6 Stator...
            //36X6 & 34X6 & 34X3 Stator
            {"3416P", 11.4d }, // 600WSK25_6  
            {"3416F", 11.4d }, // 600WSK35_6  
            {"3416D", 15d   }, // 750WSK35_6  
            {"3416J", 15d   }, // 750WSK55_6  
            {"3411S", 6d    }, //1000WSK25_6  
            {"3411H", 6d    }, //1000WSK35_6  

            //# ONLY Stator
            //23X1 & 24X1 & 26X1 & 25X1 Stator...
            //23X3 & 24X3 & 26X3 & 25X3 Stator
            {"2346P", 10.4d }, // 600WSK24_2
            {"2346F", 10.4d }, // 600WSK34_2
            {"2346D", 13d   }, // 750WSK34_2
            {"2346J", 13d   }, // 750WSK55_2
            {"2341S", 5.4d  }, //1000WSK24_2 
            {"2341H", 5.4d  }, //1000WSK34_2 

            //23X6 & 24X6 & 26X6 & 25X6 Stator...
            //23X3 & 24X3 & 26X3 & 25X3 Stator
            {"2336P", 11d   }, // 600WSK24_3  
            {"2336F", 11d   }, // 600WSK34_3  
            {"2336D", 13.2d }, // 750WSK34_3  
            {"2336J", 13.2d }, // 750WSK55_3  
            {"2331S", 5.8d  }, //1000WSK24_3  
            {"2331H", 5.8d  }, //1000WSK34_3  

            //23X1 & 24X1 & 26X1 & 25X1 Stator...
            //23X1 & 24X1 & 26X1 & 25X1 Stator
            {"2326P", 10.8d }, // 600WSK25_2
            {"2326F", 10.8d }, // 600WSK35_2
            {"2326D", 12.6d }, // 750WSK35_2
            {"2326J", 12.6d }, // 750WSK55_2
            {"2321S", 5.8d  }, //1000WSK25_2 
            {"2321H", 5.8d  }, //1000WSK35_2 

            //23X6 & 24X6 & 26X6 & 25X6 Stator...
            //23X6 & 24X6 & 26X6 & 25X6 Stator
            {"2316P", 9.8d  }, // 600WSK25_3  
            {"2316F", 9.8d  }, // 600WSK35_3  
            {"2316D", 12.4d }, // 750WSK35_3  
            {"2316J", 12.4d }, // 750WSK55_3  
            {"2311S", 5.2d  }, //1000WSK25_3  
            {"2311H", 5.2d  }, //1000WSK35_3  

            //LegacyModels with blower - limits normal for 600W and 1000W

            //4553 Stator...
            {"N0563A", 15.5d },//600SK30_1
            {"N0564A", 15.5d },//750SK30_1
            {"N0565A", 15.5d },//1000SK30_1

            //4553 Stator...
            {"N0563P", 15.5d },//600SK30_1
            {"N0564P", 15.5d },//750SK30_1
            {"N0565P", 15.5d },//1000SK30_1

            //4533 Stator...
            {"N1433A", 15.5d },//600SK50_1
            {"N1434A", 15.5d },//750SK50_1
            {"N1435A", 15.5d },//1000SK50_1

            //4533 Stator...
            {"N1433P", 15.5d },//600SK50_1
            {"N1434P", 15.5d },//750SK50_1
            {"N1435P", 15.5d },//1000SK50_1

            //D510 Stator...
            {"D1003A", 15.5d },//600SK30_1
            {"D1004A", 15.5d },//750SK30_1
            {"D1005A", 15.5d },//1000SK30_1

            //D510 Stator...
            {"D1003P", 15.5d },//600SK30_1
            {"D1004P", 15.5d },//750SK30_1
            {"D1005P", 15.5d } //1000SK30_1     
        };

        /// <summary>
        /// Highest allowed temperature with a blower, over the same keys as RmsSlowLimit and
        /// returned by MaxTempWithBlower; "3446P" gives 89, "2316D" gives 79, and every legacy N-
        /// or D-prefixed key gives 85.
        /// </summary>
        private static readonly Dictionary<string, double> OverTempMaxWithBlower = new Dictionary<string, double>
        {
            //WITH BLOWERS
            //23X1 & 24X1 Stator...
            //# Range
            //36X1 & 34X6 & 34X3 Stator
            //#.#REV, #.#AMP, #F
            {"3446P", 89d   }, // 600WSK24_3
            {"3446F", 89d   }, // 600WSK34_3
            {"3446D", 85d   }, // 750WSK34_3
            {"3446J", 85d   }, // 750WSK55_3
            {"3441S", 91d   }, //1000WSK24_3
            {"3441H", 91d   }, //1000WSK34_3

            //23X6 & 24X6 Stator...
            //36X6 & 34X6 & 34X3 Stator
            {"3436P", 90d   }, // 600WSK24_6
            {"3436F", 90d   }, // 600WSK34_6
            {"3436D", 85d   }, // 750WSK34_6
            {"3436J", 85d   }, // 750WSK55_6
            {"3432S", 91d   }, //1000WSK24_6
            {"3432H", 91d   }, //1000WSK34_6

            //26X1 & 25X1 Stator...
            //36X1 & 34X6 & 34X3 Stator
            {"3426P", 90d   }, // 600WSK25_3
            {"3426F", 90d   }, // 600WSK35_3
            {"3426D", 89d   }, // 750WSK35_3
            {"3426J", 89d   }, // 750WSK55_3
            {"3421S", 91d   }, //1000WSK25_3 
            {"3421H", 91d   }, //1000WSK35_3 

            //26X6 & 25X6 Stator...
            //36X6 & 34X6 & 34X3 Stator
            {"3416P", 92d   }, // 600WSK25_6  
            {"3416F", 92d   }, // 600WSK35_6  
            {"3416D", 87d   }, // 750WSK35_6  
            {"3416J", 87d   }, // 750WSK55_6  
            {"3411S", 88d   }, //1000WSK25_6  
            {"3411H", 88d   }, //1000WSK35_6  

            //# ONLY Stator
            //23X1 & 24X1 & 26X1 & 25X1 Stator...
            //23X3 & 24X3 & 26X3 & 25X3 Stator
            {"2346P", 83d   }, // 600WSK24_2
            {"2346F", 83d   }, // 600WSK34_2
            {"2346D", 85d   }, // 750WSK34_2
            {"2346J", 85d   }, // 750WSK55_2
            {"2341S", 82d   }, //1000WSK24_2 
            {"2341H", 82d   }, //1000WSK34_2 

            //23X6 & 24X6 & 26X6 & 25X6 Stator...
            //23X3 & 24X3 & 26X3 & 25X3 Stator
            {"2336P", 83d   }, // 600WSK24_3  
            {"2336F", 83d   }, // 600WSK34_3  
            {"2336D", 84d   }, // 750WSK34_3  
            {"2336J", 84d   }, // 750WSK55_3  
            {"2331S", 80d   }, //1000WSK24_3  
            {"2331H", 80d   }, //1000WSK34_3  

            //23X1 & 24X1 & 26X1 & 25X1 Stator...
            //23X1 & 24X1 & 26X1 & 25X1 Stator
            {"2326P", 82d   }, // 600WSK25_2
            {"2326F", 82d   }, // 600WSK35_2
            {"2326D", 81d   }, // 750WSK35_2
            {"2326J", 81d   }, // 750WSK55_2
            {"2321S", 80d   }, //1000WSK25_2 
            {"2321H", 80d   }, //1000WSK35_2 

            //23X6 & 24X6 & 26X6 & 25X6 Stator...
            //23X6 & 24X6 & 26X6 & 25X6 Stator
            {"2316P", 82d   }, // 600WSK25_3  
            {"2316F", 82d   }, // 600WSK35_3  
            {"2316D", 79d   }, // 750WSK35_3  
            {"2316J", 79d   }, // 750WSK55_3  
            {"2311S", 80d   }, //1000WSK25_3  
            {"2311H", 80d   }, //1000WSK35_3  

            //LegacyModels with blower
            //4553 Stator...
            {"N0563A", 85d  },//600SK30_1
            {"N0564A", 85d  },//750SK30_1
            {"N0565A", 85d  },//1000SK30_1

            //4553 Stator...
            {"N0563P", 85d  },//600SK30_1
            {"N0564P", 85d  },//750SK30_1
            {"N0565P", 85d  },//1000SK30_1

            //4533 Stator...
            {"N1433A", 85d  },//600SK50_1
            {"N1434A", 85d  },//750SK50_1
            {"N1435A", 85d  },//1000SK50_1

            //4533 Stator...
            {"N1433P", 85d  },//600SK50_1
            {"N1434P", 85d  },//750SK50_1
            {"N1435P", 85d  },//1000SK50_1

            //D510 Stator...
            {"D1003A", 85d  },//600SK30_1
            {"D1004A", 85d  },//750SK30_1
            {"D1005A", 85d  },//1000SK30_1

            //D510 Stator...
            {"D1003P", 85d  },//600SK30_1
            {"D1004P", 85d  },//750SK30_1
            {"D1005P", 85d  } //1000SK30_1
        };

        /// <summary>
        /// Highest allowed temperature without a blower, looked up through PartNumberParser.Core
        /// rather than CoreAndPowerKey, so its keys take a different form: they carry an X where
        /// the with-blower keys carry a digit, as in "344XP" rather than "3446P". "344XP" gives
        /// 101, "231XD" gives 95 and the legacy keys give 105. Returned by MaxTempWithoutBlower.
        /// </summary>
        private static readonly Dictionary<string, double> OverTempMaxWithoutBlower = new Dictionary<string, double>
        {
            //WITHOUT BLOWERS
            //23X1 & 24X1 Stator...
            //# Range
            //36X1 Stator              
            //#.#REV, #.#AMP
            {"344XP", 101d  },// 600WSK24_3
            {"344XF", 101d  },// 600WSK34_3
            {"344XD", 101d  },// 750WSK34_3
            {"344XJ", 101d  },// 750WSK55_3
            {"344XS", 101d  },//1000WSK24_3
            {"344XH", 101d  },//1000WSK34_3

            //23X6 & 24X6 Stator...
            //34X6 Stator
            {"343XP", 101d  }, // 600WSK24_6
            {"343XF", 101d  }, // 600WSK34_6
            {"343XD", 102d  }, // 750WSK34_6
            {"343XJ", 102d  }, // 750WSK55_6
            {"343XS", 101d  }, //1000WSK24_6
            {"343XH", 101d  }, //1000WSK34_6

            //26X1 & 25X1 Stator...
            //36X1 Stator
            {"342XP", 100d  }, // 600WSK25_3
            {"342XF", 100d  }, // 600WSK35_3
            {"342XD", 102d  }, // 750WSK35_3
            {"342XJ", 102d  }, // 750WSK55_3
            {"342XS", 101d  }, //1000WSK25_3 
            {"342XH", 101d  }, //1000WSK35_3 

            //26X6 & 25X3 Stator...
            //34X6 Stator
            {"341XP", 102d  }, // 600WSK25_6  
            {"341XF", 102d  }, // 600WSK35_6  
            {"341XD", 102d  }, // 750WSK35_6  
            {"341XJ", 102d  }, // 750WSK55_6  
            {"341XS", 102d  }, //1000WSK25_6  
            {"341XH", 102d  }, //1000WSK35_6  

            //# ONLY Stator
            //23X1 & 24X1 & 26X1 & 25X1 Stator...
            //23X3 & 24X3 & 26X3 & 25X3 Stator
            {"234XP", 100d  }, // 600WSK24_2
            {"234XF", 100d  }, // 600WSK34_2
            {"234XD", 98d   }, // 750WSK34_2
            {"234XJ", 98d   }, // 750WSK55_2
            {"234XS", 96d   }, //1000WSK24_2 
            {"234XH", 96d   }, //1000WSK34_2 

            //26X6 & 34X6 & 23X6 & 24X6 & 26X6 & 25X6 Stator...
            //23X6 & 24X6 & 26X6 & 25X6 Stator
            {"233XP", 96d   }, // 600WSK24_3  
            {"233XF", 96d   }, // 600WSK34_3  
            {"233XD", 99d   }, // 750WSK34_3  
            {"233XJ", 99d   }, // 750WSK55_3  
            {"233XS", 96d   }, //1000WSK24_3  
            {"233XH", 96d   }, //1000WSK34_3  

            //23X1 & 24X1 & 26X1 & 25X1 Stator...
            //23X1 & 24X1 & 26X1 & 25X1 Stator
            {"232XP", 96d   }, // 600WSK25_2
            {"232XF", 96d   }, // 600WSK35_2
            {"232XD", 97d   }, // 750WSK35_2
            {"232XJ", 97d   }, // 750WSK55_2
            {"232XS", 96d   }, //1000WSK25_2 
            {"232XH", 96d   }, //1000WSK35_2 

            //34X6 & 23X6 & 24X6 & 26X6 & 25X6 Stator...
            //23X6 & 24X6 & 26X6 & 25X6 Stator
            {"231XP", 96d   }, // 600WSK25_3  
            {"231XF", 96d   }, // 600WSK35_3  
            {"231XD", 95d   }, // 750WSK35_3  
            {"231XJ", 95d   }, // 750WSK55_3  
            {"231XS", 95d   }, //1000WSK25_3  
            {"231XH", 95d   }, //1000WSK35_3  
            
            //LegacyModels without blowers
            //4553 Stator...
            {"N056XA", 105d },//600SK30_1
            {"N056XP", 105d },//750SK30_1

            //D510 Stator...
            {"N143XA", 105d },//600SK50_1
            {"N143XP", 105d },//750SK50_1

            //D510 Stator...
            {"D100XA", 105d },//600SK30_1
            {"D100XP", 105d } //750SK30_1
        };

        /// <summary>
        /// Holds only the legacy N- and D-prefixed keys, all set to 1.0, so RmsSlowTcWithBlower
        /// returns null for every newer model: "N0563A" gives 1.0 while "3446P" gives null.
        /// </summary>
        private static readonly Dictionary<string, double> RmsSlowTc = new Dictionary<string, double>
        {
            {"N0563A", 1.0d },       //600SK30_1
            {"N0564A", 1.0d },       //750SK30_1
            {"N0565A", 1.0d },       //1000SK30_1

            {"N0563P", 1.0d },       //600SK30_1
            {"N0564P", 1.0d },       //750SK30_1
            {"N0565P", 1.0d },       //1000SK30_1

            {"N1433A", 1.0d },       //600SK50_1
            {"N1434A", 1.0d },       //750SK50_1
            {"N1435A", 1.0d },       //1000SK50_1

            {"N1433P", 1.0d },       //600SK50_1
            {"N1434P", 1.0d },       //750SK50_1
            {"N1435P", 1.0d },       //1000SK50_1

            {"D1003A", 1.0d },       //600SK30_1
            {"D1004A", 1.0d },       //750SK30_1
            {"D1005A", 1.0d },       //1000SK30_1

            {"D1003P", 1.0d },       //600SK30_1
            {"D1004P", 1.0d },       //750SK30_1
            {"D1005P", 1.0d }        //1000SK30_1
        };

        /// <summary>
        /// True only when the ConfigHardware parameter has a UsingBlower field whose value is exactly 1;
        /// a missing field or any other value, 2 included, counts as no blower.
        /// </summary>
        public static bool UsingBlower(INode node)
        {
            // TryGetField is evaluated first, so the field's value is read only when the field
            // exists.
            return node.TryGetField(ParameterKeys.ConfigHardware, "UsingBlower", out IParamField blower) &&
                   blower.Value == 1;
        }

        /// <summary>
        /// A model qualifies only if it is not an SK model and its CoreAndPowerKey is in both
        /// with-blower tables; an SK part number is refused even when its key is listed. A null key
        /// is replaced by the empty string, which matches no entry and avoids the
        /// ArgumentNullException that ContainsKey throws for null.
        /// </summary>
        public static bool CanHaveBlower(string pn)
        {
            return !PartNumberParser.IsModelSK(pn) &&
                   OverTempMaxWithBlower.ContainsKey(PartNumberParser.CoreAndPowerKey(pn) ?? "") &&
                   RmsSlowLimit.ContainsKey(PartNumberParser.CoreAndPowerKey(pn) ?? "");
        }

        /// <summary>
        /// False when the node has no PartNumber parameter; a null model number is passed
        /// on as the empty string and so is refused.
        /// </summary>
        public static bool CanHaveBlower(INode node)
        {
            return node.TryGetParam(ParameterKeys.PartNumber, out INodeParameter<string> partNumber) &&
                   CanHaveBlower(partNumber.Value ?? "");
        }

        /// <summary>
        /// Returns 0 both when the parameter is missing and when the key is not listed, so a result
        /// of 0 means that no with-blower limit is known for this node.
        /// </summary>
        public static double MaxTempWithBlower(INode node)
        {
            if (!node.TryGetParam(ParameterKeys.PartNumber, out INodeParameter<string> partNumber))
            {
                return 0d;
            }

            return OverTempMaxWithBlower.TryGetValue(PartNumberParser.CoreAndPowerKey(partNumber.Value) ?? "", out double maxTemp) ? maxTemp : 0d;
        }

        /// <summary>
        /// Unlike the with-blower methods, this reports an unknown model as null, not 0, letting
        /// callers tell a missing limit from a real one.
        /// </summary>
        public static double? MaxTempWithoutBlower(INode node)
        {
            if(!node.TryGetParam(ParameterKeys.PartNumber, out INodeParameter<string> partNumber))
            {
                return null;
            }

            // Keyed by Core, not CoreAndPowerKey; a null key becomes the empty string, which is
            // never a key, so the result is null.
            return OverTempMaxWithoutBlower.TryGetValue(PartNumberParser.Core(partNumber.Value) ?? "", out double maxTemp) ? maxTemp : (double?)null;
        }

        /// <summary>
        /// Uses the same CoreAndPowerKey lookup as CanHaveBlower, and every entry in RmsSlowLimit
        /// is nonzero, so a model CanHaveBlower accepts always gets a nonzero value here; any other
        /// model gets 0.
        /// </summary>
        public static double RmsSlowLimitWithBlower(INode node)
        {
            if (!node.TryGetParam(ParameterKeys.PartNumber, out INodeParameter<string> partNumber))
            {
                return 0d;
            }

            return RmsSlowLimit.TryGetValue(PartNumberParser.CoreAndPowerKey(partNumber.Value) ?? "", out double rmsSlowLimit) ? rmsSlowLimit : 0d;
        }

        /// <summary>
        /// Null when the parameter is missing or the model is not one of RmsSlowTc's legacy keys;
        /// for every listed model the value is 1.0.
        /// </summary>
        public static double? RmsSlowTcWithBlower(INode node)
        {
            if(!node.TryGetParam(ParameterKeys.PartNumber, out INodeParameter<string> partNumber))
            {
                return null;
            }

            return RmsSlowTc.TryGetValue(PartNumberParser.CoreAndPowerKey(partNumber.Value) ?? "", out double value) ? value : (double?)null;
        }
    }
}
