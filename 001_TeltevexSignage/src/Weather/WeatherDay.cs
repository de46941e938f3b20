/*
 * Builds one day's weather values from an XML node, choosing one of three parsers by feed type.
 * Each parser walks the node's children in order, keeps the title, and breaks the description
 * text, which carries HTML markup, apart with index searches and splits into display strings and
 * integer Celsius values. Fahrenheit readings become Celsius by subtracting 32 and multiplying by
 * 5/9, then rounding. The whole parse sits in one try block, so a malformed node stops parsing
 * there, writes the message to the console and keeps what was filled so far. GetTime turns sunrise
 * and sunset text into TimeSpans for the third format.
 */
using System;
using System.Xml;
using Teltevex.Client;

namespace Teltevex.Signage.Weather
{
	internal class WeatherDay
	{
        /// <summary>
        /// Null until a title child is read. The WeatherBug format also sets it back to null for
        /// titles it does not recognise.
        /// </summary>
        public string Title = null;
		public string Overview;
		public string MaxTemp;
		public string MinTemp;
		public string MaxTempF;
		public string MinTempF;
        /// <summary>
        /// These defaults of 20 and 10 remain whenever no temperature is parsed for this day.
        /// </summary>
        public int    MaxTempC = 20;
        public int    MinTempC = 10;
		public string WindDirection;
		public string WindSpeed;
		public string Pollution;
		public string UVRisk;
		public string Visibility;
		public string Pressure;
		public string Humidity;
		/// <summary>
		/// Sunset and Sunrise are filled only by the third format, from description entries.
		/// SunFound is set only when a sunset entry is read.
		/// </summary>
		public TimeSpan Sunset;
		public TimeSpan Sunrise;
        public bool SunFound = false;
        /// <summary>
        /// Set only by the WeatherBug format: by the clock for current conditions, or by the word
        /// "night" in a forecast title.
        /// </summary>
        public bool IsNight = false;

		public WeatherDay(XmlNode NewWeather,WeatherTypes NewWeatherType)
		{
			try
			{
				// Only direct children are read, and any element name other than title or
				// description is skipped by the switches.
				XmlNode Child = NewWeather.FirstChild;
				int i = 0;
				int j = 0;
				int k;
                int  m = 0;
				string[] MyVal;
				string Keyword = null;
				string Bit = null;
				string Comment = null;
                // Set while reading the title, so a title child must come before the description
                // child for the live layout to be used.
                bool IsLive = false;

				// Because the WXBug format is tested first, the next branch is reached only for
				// WeatherBug.
				if (NewWeatherType == WeatherTypes.WXBug)
				{
					while (Child != null)
					{
						switch (Child.Name.ToLower())
						{
							case  "title":
								this.Title = Child.InnerText;
                                // Live titles keep the text after the prefix. Other titles are cut
                                // at the first apostrophe, so "Tuesday's Forecast" gives
                                // "Tuesday". A title with no apostrophe makes Substring throw, and
                                // parsing ends in the catch.
                                if (Title.StartsWith("Live Conditions from "))
                                {
                                    IsLive = true;
                                    this.Title = this.Title.Substring("Live Conditions from ".Length);
                                }
                                else
                                {
                                    i = this.Title.IndexOf('\'');
                                    this.Title = this.Title.Substring(0,i);
                                }
								break;
							case  "description":
								Keyword = Child.InnerText;
								// Finds the first bold run. In the live layout its text becomes
								// the overview and Keyword keeps the full markup for the pair
								// loop; otherwise Keyword is cut to that text. With no "<b>", k is
								// -1, the live loop does not run, and the non-live path parses the
								// whole text.
								k = Keyword.IndexOf("<b>");
								if (k > -1)
								{
									m = Keyword.IndexOf("</b>",k);
                                    if (m > -1)
                                    {
                                        if (IsLive)
                                        {
                                            this.Overview = Keyword.Substring(k + 3, m - k - 3);
                                        }
                                        else
                                        {
                                            Keyword = Keyword.Substring(k + 3, m - k - 3);
                                        }
                                    }
								}
                                if (IsLive)
                                {
                                    // Reads each "<b>Label:</b>value&nbsp;" pair in turn, starting
                                    // after the previous one. The loop stops when no further "<b>"
                                    // or ":</b>" is found.
                                    while ((m < Keyword.Length) && (m > -1) && (k > -1))
                                    {
                                        k = Keyword.IndexOf("<b>", m);
                                        if (k > -1)
                                        {
                                            m = Keyword.IndexOf(":</b>", k);
                                            if (m > -1)
                                            {
                                                // Bit is the label without its colon. The value
                                                // starts at m + 6, which skips the five characters
                                                // of ":</b>" and one more, and runs to the next
                                                // "&nbsp;". When there is no "&nbsp;", the pair is
                                                // skipped and the search resumes from m.
                                                Bit = Keyword.Substring(k + 3, m - k - 3);
                                                j = Keyword.IndexOf("&nbsp;", m);
                                                if (j > -1)
                                                {
                                                    Comment = Keyword.Substring(m + 6, j - m - 6);
                                                    switch (Bit.ToLower())
                                                    {
                                                        case "temperature":
                                                            Comment = Comment.Replace("&deg;", "°");
                                                            this.MaxTempF = Comment;
                                                            // For a reading of 65, (65 - 32) * 5/9 = 18.33, so
                                                            // MaxTempC is 18 and MaxTemp is "18 °C". MaxTempF
                                                            // keeps the feed text.
                                                            this.MaxTempC = (int)Math.Round(0.5555555555555556 * (Tools.ToDouble(Comment) - 32));
                                                            this.MaxTemp = MaxTempC + " °C";
                                                            break;
                                                        case "humidity":
                                                            this.Humidity = Comment;
                                                            break;
                                                        case "pressure":
                                                            this.Pressure = Comment.Replace("&quot;", "\"");
                                                            break;
                                                        case "wind speed":
                                                            // Only a three-part value is used: "8 mph SW" gives
                                                            // WindSpeed "8mph" and WindDirection "SW". Any other
                                                            // shape leaves both unset.
                                                            MyVal = Comment.Split(' ');
                                                            if (MyVal.Length == 3)
                                                            {
                                                                this.WindSpeed = MyVal[0] + MyVal[1];
                                                                this.WindDirection = MyVal[2];
                                                            }
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Sentences are split on '.'. The first becomes the overview,
                                    // and each later one is matched by its opening words.
                                    MyVal = Keyword.Split('.');
                                    this.Overview = MyVal[0];
                                    for (k = 1; k < MyVal.Length; k ++)
                                    {
                                        Keyword = MyVal[k].Trim();
                                        if (Keyword.StartsWith("Highs"))
                                        {
                                            j = Keyword.LastIndexOf(' ');
                                            if (j > -1)
                                            {
                                                if (Keyword.EndsWith("s"))
                                                {
                                                    Keyword = Keyword.Substring(0,Keyword.Length - 1);
                                                }
                                                Comment = Keyword.Substring(j+1,Keyword.Length-j-1);
                                                // The three letters before the number pick the
                                                // offset: "wer" adds 2, "per" adds 8, "mid" adds 5,
                                                // and any other word, such as "around" or "middle",
                                                // leaves the number as written. Trace for "Highs
                                                // lower 80s": the trailing "s" is dropped, Comment
                                                // is "80", and the offset gives 82. MaxTempF becomes
                                                // "82 °F" and MaxTempC is round(50 * 5/9) =
                                                // round(27.78) = 28.
                                                switch (Keyword.Substring(j-3,3))
                                                {
                                                    case "wer":
                                                        //lower
                                                        Comment = "" + (2 + Convert.ToInt32(Comment));
                                                        break;
                                                    case "per":
                                                        //upper
                                                        Comment = "" + (8 + Convert.ToInt32(Comment));
                                                        break;
                                                    case "mid":
                                                        //mid
                                                        Comment = "" + (5 + Convert.ToInt32(Comment));
                                                        break;
                                                }
                                                this.MaxTempF = Comment + " °F";
                                                this.MaxTempC =  (int)Math.Round(0.5555555555555556 * (Tools.ToDouble(Comment) - 32));
                                                this.MaxTemp = MaxTempC + " °C";
                                            }
                                        }
                                        else if (Keyword.StartsWith("Lows"))
                                        {
                                            // Same steps as the Highs case, filling the minimum
                                            // fields. For example, "Lows upper 50s" gives 58 °F
                                            // and round(26 * 5/9) = 14 °C.
                                            j = Keyword.LastIndexOf(' ');
                                            if (j > -1)
                                            {
                                                if (Keyword.EndsWith("s"))
                                                {
                                                    Keyword = Keyword.Substring(0,Keyword.Length - 1);
                                                }
                                                Comment = Keyword.Substring(j+1,Keyword.Length-j-1);
                                                switch (Keyword.Substring(j-3,3))
                                                {
                                                    case "wer":
                                                        //lower
                                                        Comment = "" + (2 + Convert.ToInt32(Comment));
                                                        break;
                                                    case "per":
                                                        //upper
                                                        Comment = "" + (8 + Convert.ToInt32(Comment));
                                                        break;
                                                    case "mid":
                                                        //mid
                                                        Comment = "" + (5 + Convert.ToInt32(Comment));
                                                        break;
                                                }
                                                this.MinTempF = Comment + " °F";
                                                this.MinTempC =  (int)Math.Round(0.5555555555555556 * (Tools.ToDouble(Comment) - 32));
                                                this.MinTemp = MinTempC + " °C";
                                            }
                                        }
                                        else if (!Keyword.StartsWith("Wind gusts"))
                                        {
                                            // Any other sentence that contains "mph" and does not
                                            // start with "Wind gusts" is read as wind.
                                            j = Keyword.LastIndexOf("mph");
                                            if (j > -1)
                                            {
                                                // k is the space before the last number, searched
                                                // back from two characters before "mph". For
                                                // example, "West winds 5 to 10 mph" gives Comment
                                                // "10" and WindSpeed "10mph".
                                                k = Keyword.LastIndexOf(" ",j-2);
                                                Comment = Keyword.Substring(k+1,j-k-2);
                                                // Only the start of the sentence is tested, in the
                                                // order East, West, North, South, so "Northwest
                                                // winds" gives "N". A sentence matching none of them
                                                // keeps any earlier direction.
                                                if (Keyword.StartsWith("East"))
                                                {
                                                    this.WindDirection = "E";
                                                }
                                                else if (Keyword.StartsWith("West"))
                                                {
                                                    this.WindDirection = "W";
                                                }
                                                else if (Keyword.StartsWith("North"))
                                                {
                                                    this.WindDirection = "N";
                                                }
                                                else if (Keyword.StartsWith("South"))
                                                {
                                                    this.WindDirection = "S";
                                                }
                                                this.WindSpeed = Comment + "mph";
                                            }
                                        }
                                    }
                                }
								break;
						}
						Child = Child.NextSibling;
					}
				}
				else if ((NewWeatherType == WeatherTypes.WeatherBug) || (NewWeatherType == WeatherTypes.WXBug))
				{
                    // Set by a "Current Conditions" title. It makes the description use the
                    // labelled-value parser instead of the forecast sentence parser.
                    bool IsToday = false;
					while (Child != null)
					{
                        switch (Child.Name.ToLower())
						{
							case  "title":
								this.Title = Child.InnerText;
								if (this.Title.StartsWith("Current Conditions"))
								{
									this.Title = "Current Conditions";
                                    IsToday = true;
                                    if ((NewWeatherType == WeatherTypes.WeatherBug) || (NewWeatherType == WeatherTypes.WXBug))
                                    {
                                        DateTime TimeNow = DateTime.Now;
                                        // Counts as night from 20:00 through 08:59, using the
                                        // local clock when the node is parsed rather than any time
                                        // in the feed.
                                        if ((TimeNow.Hour >= 20) || (TimeNow.Hour <= 8))
                                        {
                                            this.IsNight = true;
                                        }
                                    }
								}
								else if (this.Title.StartsWith("Forecast for "))
								{
                                    // A title such as "Forecast for Tuesday Night" becomes
                                    // "Tuesday Night", and IsNight comes from a case-insensitive
                                    // search for "night".
                                    this.Title = this.Title.Replace("Forecast for ","");
                                    if ((NewWeatherType == WeatherTypes.WeatherBug) || (NewWeatherType == WeatherTypes.WXBug))
                                    {
                                        this.IsNight = this.Title.ToLower().IndexOf("night") > -1;
                                    }
                                }
                                else
                                {
                                    // Any other title is discarded.
                                    this.Title = null;
                                }
								break;
							case  "description":
								Keyword = Child.InnerText;
								if (IsToday)
								{
									// The first bold text is normally the sky condition used as
									// the overview. When it is the "Temperature:" label instead,
									// the overview defaults to "Fair" and j is reset to 0, so the
									// loop also reads that first label. With no "<b>" at all, j is
									// still 0 and the loop finds no label and ends on its first
									// pass.
									i = Keyword.IndexOf("<b>");
									if (i > -1)
									{
										j = Keyword.IndexOf("</b>",i + 3);
										this.Overview = Keyword.Substring(i + 3,j - i - 3);
                                        if (this.Overview == "Temperature:")
                                        {
                                            j = 0;
                                            this.Overview = "Fair";
                                        }
									}
									m = j;
									do
									{//<b>Temperature:</b>&nbsp;65&deg;F&nbsp;18&deg;C<br><b>Dew Point:</b>&nbsp;35&deg;F<br><b>Wind Speed:</b>&nbsp;SW&nbsp;8mph<br><b>Humidity:</b>&nbsp;35.42&nbsp;%<br><b>Pressure:</b>&nbsp;29.87&nbsp;&quot;Hg<br
										i = Keyword.IndexOf("<b>",m);
										if (i > -1)
										{
											j = Keyword.IndexOf("</b>",i + 3);
											// Bit drops the label's last character, its colon.
											// Comment is the text from just after "</b>" to the
											// next tag, with &nbsp; turned to spaces and trimmed.
											// With the sample above, Temperature gives "65°F
											// 18°C", Humidity gives "35.42 %" and Pressure gives
											// "29.87 \"Hg".
											Bit = Keyword.Substring(i + 3,j - i - 4);
											k = Keyword.IndexOf("<",j + 1);
											if (k > -1)
											{
												Comment = Keyword.Substring(j+4,k-j-4);
                                                Comment = Comment.Replace("&nbsp;"," ").Trim();
												Comment = Comment.Replace("&deg;","°");
                                                Comment = Comment.Replace("&quot;","\"");
                                                switch(Bit)
    											{
    												case "Temperature":
    													// m is borrowed here as the index of the degree sign
    													// and is restored from j after the switch, so the
    													// scan position is not lost. MaxTempF keeps the
    													// whole text, while MaxTempC uses the digits before
    													// the sign: round((65 - 32) * 5/9) = 18.
    													m = Comment.IndexOf('°');
                                                        if (m > -1)
                                                        {
                                                            MaxTempF = Comment;
                                                            MaxTempC = (int)Math.Round(0.5555555555555556 * (Tools.ToDouble(Comment.Substring(0,m)) - 32));
                                                            MaxTemp = MaxTempC + " °C";
                                                        }
    													break;
    												case "Dew Point":
    													break;
    												case "Pressure":
													Pressure = Comment;
													break;
												case "Humidity":
													Humidity = Comment;
													break;
												case "Wind Speed":
													MyVal = Comment.Split(' ');
													// The feed gives the direction, then the speed, as in
													// "SW 8mph". Three parts give the speed first and the
													// direction third, as in "8 mph SW".
													if (MyVal.Length == 2)
													{
														WindDirection = MyVal[0].Trim();
														WindSpeed = MyVal[1].Trim();
													}
													else
													{
														WindDirection = MyVal[2].Trim();
														WindSpeed = MyVal[0].Trim() + "mph";
													}
													break;
											}
										}
										// Resumes after the current label's "</b>". When no tag
										// follows, the entry is skipped. The scan ends when no
										// further "<b>" is found.
										m = j;
									}
								    else
    								    {
									    m = Keyword.Length;
								    }
							    }while (m < Keyword.Length);
								}
								else
    								    {
									// The forecast text is taken from after the first '>' up to
									// the next '<'. Its first sentence, cut before any " in ",
									// becomes the overview, and the rest is lower-cased for
									// matching.
									i = Keyword.IndexOf(">");
									if (i > -1)
									{//Tonight&#39;s...</b>&nbsp;<br />Wed night, Sep. 15 Mostly Cloudy and Mild. Lows around middle 60s. West winds 5 to 10 mph.</font></td></tr><tr><td><font face=Arial size=2>&nbsp;</font></td></td>
										j = Keyword.IndexOf("<",i+1);
										Keyword = Keyword.Substring(i+1,j-i-1);
										i = Keyword.IndexOf(".");
										if (i > -1)
										{
											this.Overview = Keyword.Substring(0,i).Trim();
											j = this.Overview.IndexOf(" in ");
											if (j > -1)
											{
												this.Overview = this.Overview.Substring(0 , j).Trim();
											}
											Keyword = Keyword.Substring(i+1).Trim().ToLower();//Wed night, Sep. 15
											j = Keyword.IndexOf("highs");//Tuesday Highs lower 80s.
											if (j == -1)
											{
												j = Keyword.IndexOf("lows");
											}
											if (j > -1)
											{//Lows around middle 60s. West winds 5 to 10 mph.
												// Drops any words before the first "highs", or
												// before "lows" when there is no "highs".
												Keyword = Keyword.Substring(j , Keyword.Length - j).Trim();
											}
											j = Keyword.IndexOf('.');
											k = Keyword.LastIndexOf(' ' , j);
											if (k > -1)
											{
												// Reads the number before the first '.', dropping
												// its last character. Trace for "lows around middle
												// 60s. west winds 5 to 10 mph.": Comment is "60",
												// "middle" contains "mid" so m becomes 65, MinTempF
												// is "65 °F" and MinTempC is round(33 * 5/9) = 18.
												Comment = Keyword.Substring(k + 1 , j - k - 2);
												m = Tools.ToInt(Comment);
												// "lower", "mid" and "upper" are searched anywhere
												// in the remaining text, including the wind
												// sentence, and tested in that order, so at most one
												// offset of 2, 5 or 8 is added.
												if (Keyword.IndexOf("lower") > -1)
												{
													m += 2;
												}
												else if (Keyword.IndexOf("mid") > -1)
												{
													m += 5;
												}
												else if (Keyword.IndexOf("upper") > -1)
												{
													m += 8;
												}
												if (Keyword.StartsWith("highs"))
												{
													this.MaxTempF = m + " °F";
													MaxTempC = (int)Math.Round(0.5555556f * (m - 32));
													this.MaxTemp = MaxTempC + " °C";
												}
												else if (Keyword.StartsWith("lows"))
												{
													this.MinTempF = m + " °F";
													this.MinTempC = (int)Math.Round(0.5555556f * (m - 32));
													this.MinTemp = MinTempC + " °C";
												}
												if (j < Keyword.Length - 2)
												{
													// Skips the '.' and the space after it, leaving the
													// wind sentence. When nothing follows, Keyword is
													// empty and no wind is read.
													Keyword = Keyword.Substring(j+2);
												}
												else
												{
													Keyword = "";
												}
												j = Keyword.IndexOf("winds");
												if (j > -1)
												{
													// The words before "winds" lose their spaces, and
													// compass words become letters in the order north,
													// south, east, west, so "northwest" gives "NW" and
													// "west" gives "W".
													this.WindDirection = Keyword.Substring(0,j).Replace(" ","");
													this.WindDirection = this.WindDirection.Replace("north" , "N");
													this.WindDirection = this.WindDirection.Replace("south" , "S");
													this.WindDirection = this.WindDirection.Replace("east" , "E");
													this.WindDirection = this.WindDirection.Replace("west" , "W");
													j = Keyword.IndexOf("mph");
													if (j > -1)
													{
														// Takes the number before "mph", so "5 to 10 mph"
														// gives "10mph". If "winds" appears with no "mph",
														// the speed is set to 1mph.
														i = Keyword.LastIndexOf(' ',j-2);
														this.WindSpeed = Keyword.Substring(i,j-i).Trim() + "mph";
													}
													else
													{
														this.WindSpeed = "1mph";
													}
												}
											}
										}
								}
							}
								break;
						}
						Child = Child.NextSibling;
					}
				}
				else
				{
					// Any other feed type: the title holds a day name and a condition, and the
					// description holds comma-separated "label: value" entries.
					while (Child != null)
					{
                        switch (Child.Name.ToLower())
						{
							case  "title":
								this.Title = Child.InnerText;
								// Only the text before the first comma is used, split at ':'. For
								// example, "Monday: Sunny, ..." gives Title "Monday" and Overview
								// "Sunny". With no comma, the full title is kept and Overview is
								// left unset.
								j = this.Title.IndexOf(',');
								if (j > -1)
								{
									Keyword = this.Title.Substring(0,j);
									MyVal = Keyword.Split(':');
									this.Title = MyVal[0].Trim();
									if (MyVal.Length > 1)
									{
										this.Overview = MyVal[1].Trim();
									}
								}
								break;
							case  "description":
								// Each entry is split on ':'. Labels are matched
								// case-insensitively after trimming, and unknown labels are
								// ignored.
								MyVal = Child.InnerText.Split(',');
								for (j = 0;j < MyVal.Length;j ++)
								{
									string[] strValue = MyVal[j].Split(':');
                                    switch (strValue[0].ToLower().Trim())
                                    {
                                        case "sunset":
                                            SunFound = true;
                                            // Times contain their own colon, so the value is
                                            // rebuilt from parts 1 and 2: "Sunset: 19:45" gives
                                            // "19:45" and a TimeSpan of 19 h 45 min.
                                            Sunset = GetTime(strValue[1].Trim() + ":" + strValue[2].Trim());
                                            break;
                                        case "sunrise":
                                            Sunrise = GetTime(strValue[1].Trim() + ":" + strValue[2].Trim());
                                            break;
                                        case "max temp":
                                            MaxTemp = strValue[1].Trim();
                                            // Expects a form like "18°C (64°F)". The digits before
                                            // the degree sign give MaxTempC 18, the text after the
                                            // first space becomes MaxTempF "64°F" without
                                            // brackets, and MaxTemp is cut to "18°C".
                                            k = MaxTemp.IndexOf('°');
                                            if (k > -1)
                                            {
                                                MaxTempC = Tools.ToInt(MaxTemp.Substring(0,k));
                                            }
                                            k = MaxTemp.IndexOf(' ');
                                            if (k > -1)
                                            {
                                                MaxTempF = MaxTemp.Substring(k).Trim().Replace("(","").Replace(")","");
                                                MaxTemp = MaxTemp.Substring(0,k).Trim();
                                            }
                                            break;
                                        case "min temp":
                                            // Same split as the maximum, filling the minimum
                                            // fields.
                                            MinTemp = strValue[1].Trim();
                                            k = MinTemp.IndexOf('°');
                                            if (k > -1)
                                            {
                                                MinTempC = Tools.ToInt(MinTemp.Substring(0,k));
                                            }
                                            k = MinTemp.IndexOf(' ');
                                            if (k > -1)
                                            {
                                                MinTempF = MinTemp.Substring(k).Trim().Replace("(","").Replace(")","");;
                                                MinTemp = MinTemp.Substring(0,k).Trim();
                                            }
                                            break;
                                        case "wind direction":
                                            WindDirection = strValue[1].Trim();
                                            break;
                                        case "wind speed":
                                            WindSpeed = strValue[1].Trim();
                                            break;
                                        case "pollution":
                                            Pollution = strValue[1].Trim();
                                            break;
                                        case "uv risk":
                                            UVRisk = strValue[1].Trim();
                                            break;
                                        case "visibility":
                                            Visibility = strValue[1].Trim();
                                            break;
                                        case "pressure":
                                            Pressure = strValue[1].Trim();
                                            break;
                                        case "humidity":
                                            Humidity = strValue[1].Trim();
                                            break;
                                    }
								}
								break;
						}
						Child = Child.NextSibling;
					}
				}
			}
			catch (Exception Err)
			{
                // Any failure in the parsers ends parsing here. Fields already set are kept, and
                // the rest stay at their defaults.
                Console.WriteLine(Err.Message);
			}
		}

		/// <summary>
		/// Keeps only digits and colons, so "6:05 am" becomes "6:05" and gives 6 h 5 min. Without a
		/// colon, the digits are taken as whole hours, and any parts after the minutes are ignored.
		/// No AM/PM adjustment is made, so "7:30 pm" gives 7 h 30 min.
		/// </summary>
		private TimeSpan GetTime(string Value)
		{
			string MyStr = "";
			char MyChr;
			string[] MyVal;
			for (int i = 0;i < Value.Length;i ++)
			{
				MyChr = Value[i];
				if (char.IsDigit(MyChr) || (MyChr == ':'))
				{
					MyStr += MyChr;
				}
			}
			MyVal = MyStr.Split(':');
			if (MyVal.Length == 1)
			{
				return new TimeSpan(Tools.ToInt(MyVal[0]),0,0);
			}
			else if (MyVal.Length >= 2)
			{
				return new TimeSpan(Tools.ToInt(MyVal[0]),Tools.ToInt(MyVal[1]),0);
			}
			else
			{
				return new TimeSpan();
			}
		}


	}
}
