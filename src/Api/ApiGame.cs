namespace DorreTor.Api
{
    /// <summary>
    /// Common result wrapper; state, info, count and error come with every derived response.
    /// </summary>
    public class ApiResult : ApiBase
    {
        public int state { get; set; }
        public string info { get; set; }
        public int count { get; set; }
        public string error { get; set; }
    }

    /// <summary>
    /// Puzzle standing for the current user; best_time and best_step arrive as strings, not
    /// numbers.
    /// </summary>
    public class ApiGame : ApiResult
    {
        public int headcount { get; set; }
        public string best_time { get; set; }
        public string best_step { get; set; }
        public string nickname { get; set; }
        public string rank { get; set; }
        public string notice { get; set; }
    }

    public class ApiGamePrize
    {
        /// <summary>
        /// Gets or sets the swap.
        /// </summary>
        /// <value>
        /// The swap.
        /// </value>
        public ApiItem[] swap { get; set; }

        /// <summary>
        /// Gets or sets the road.
        /// </summary>
        /// <value>
        /// The road.
        /// </value>
        public ApiItem[] road { get; set; }

        /// <summary>
        /// Gets or sets the magic.
        /// </summary>
        /// <value>
        /// The magic.
        /// </value>
        public ApiItem[] magic { get; set; }

        /// <summary>
        /// Gets or sets the urls.
        /// </summary>
        /// <value>
        /// The urls.
        /// </value>
        public Urls urls { get; set; }

        /// <summary>
        /// One URL for each puzzle mode, using the same mode names as the prize item arrays.
        /// </summary>
        public class Urls
        {
            /// <summary>
            /// Gets or sets the swap.
            /// </summary>
            /// <value>
            /// The swap.
            /// </value>
            public string swap { get; set; }

            /// <summary>
            /// Gets or sets the road.
            /// </summary>
            /// <value>
            /// The road.
            /// </value>
            public string road { get; set; }

            /// <summary>
            /// Gets or sets the magic.
            /// </summary>
            /// <value>
            /// The magic.
            /// </value>
            public string magic { get; set; }

        }
    }

    /// <summary>
    /// Prize event list plus an optional notice; notice uses public fields, not properties, so it
    /// binds differently from the rest.
    /// </summary>
    public class ApiGamePrizeList
    {
        public class ApiNotice
        {
            /// <summary>
            /// start_time and end_time are numeric timestamps, unlike the string dates on the
            /// items.
            /// </summary>
            public long start_time;
            public long end_time;
            public string show_text;
        }
        public ApiNotice notice;
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public ApiGamePrizeItem[] data { get; set; }
    }

    public class ApiGamePrizeItem
    {
        /// <summary>
        /// Gets or sets the API.
        /// </summary>
        /// <value>
        /// The API.
        /// </value>
        public string api { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string info { get; set; }

        /// <summary>
        /// Gets or sets the prize.
        /// </summary>
        /// <value>
        /// The prize.
        /// </value>
        public string prize { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The icon.
        /// </value>
        public string icon { get; set; }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public string start_date { get; set; }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        public string end_date { get; set; }

        /// <summary>
        /// Gets or sets the puzzle.
        /// </summary>
        /// <value>
        /// The puzzle.
        /// </value>
        public string puzzle { get; set; }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        public string key { get; set; }

        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        public string number { get; set; }

        /// <summary>
        /// Gets or sets the headcount.
        /// </summary>
        /// <value>
        /// The headcount.
        /// </value>
        public string headcount { get; set; }

        public string Time
        {
            get
            {
                // Throws when start_date is null. Equal dates give a single day, e.g. "活动时间：X";
                // differing dates give "活动时间：X~Y".
                if (!start_date.Equals(end_date))
                {
                    return string.Format("活动时间：{0}~{1}", start_date, end_date);
                }
                else
                {
                    return string.Format("活动时间：{0}", start_date);
                }
            }
        }

        /// <summary>
        /// 活动是否进行中
        /// </summary>
        public bool IsActive
        {
            get
            {
                // Derived only from the server's expired flag; the local clock is never compared
                // against the dates.
                return !expired;
            }
        }

        public string ActiveTitle
        {
            get
            {
                // Button text follows IsActive: "活动结束" after the event expires, "参与活动" while it
                // runs.
                if (!IsActive)
                {
                    return "活动结束";
                }
                return "参与活动";
            }
        }
        /// <summary>
        /// Gets or sets the ranking.
        /// </summary>
        /// <value>
        /// The ranking.
        /// </value>
        public Ranking ranking { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ApiGamePrizeItem"/> is expired.
        /// </summary>
        /// <value>
        ///   <c>true</c> if expired; otherwise, <c>false</c>.
        /// </value>
        public bool expired { get; set; }

        public string sponsor_title { get; set; }
        public string sponsor_link { get; set; }
        public string Headcount
        {
            get
            {
                return string.Format("参与人数：{0}人", headcount);
            }
        }
        public string Info
        {
            get
            {
                return string.Format("活动规则：{0}", info);
            }
        }
        public string Prize
        {
            get
            {
                return string.Format("奖品内容：{0}", prize);
            }
        }

        public class Ranking
        {
            /// <summary>
            /// Gets or sets the swap.
            /// </summary>
            /// <value>
            /// The swap.
            /// </value>
            public Record[] swap { get; set; }

            /// <summary>
            /// Gets or sets the road.
            /// </summary>
            /// <value>
            /// The road.
            /// </value>
            public Record[] road { get; set; }

            /// <summary>
            /// Gets or sets the magic.
            /// </summary>
            /// <value>
            /// The magic.
            /// </value>
            public Record[] magic { get; set; }
            /// <summary>
            /// One leaderboard entry; rank starts at 1 for the top spot.
            /// </summary>
            public class Record
            {
                public bool IsTop
                {
                    // IsTop and IsRank split the entries: rank 1 is top, 2 and above are ranked,
                    // and 0 or less is neither.
                    get { return rank == 1; }
                }
                public bool IsRank
                {
                    get { return rank > 1; }
                }
                public bool IsMine
                {
                    // Checks Available first so the user_id comparison runs only when a login is
                    // active; a record without a user is not the current user's.
                    get { return OAuth.Auth.Current.Available && user != null && user.user_id == OAuth.Auth.Current.oAuth.user_id; }
                }
                /// <summary>
                /// Gets or sets the type.
                /// </summary>
                /// <value>
                /// The type.
                /// </value>
                public int type { get; set; }

                /// <summary>
                /// Gets or sets the rank.
                /// </summary>
                /// <value>
                /// The rank.
                /// </value>
                public int rank { get; set; }

                /// <summary>
                /// Gets or sets the time.
                /// </summary>
                /// <value>
                /// The time.
                /// </value>
                public int time { get; set; }

                /// <summary>
                /// Gets or sets the step.
                /// </summary>
                /// <value>
                /// The step.
                /// </value>
                public int step { get; set; }

                /// <summary>
                /// Gets or sets the image.
                /// </summary>
                /// <value>
                /// The image.
                /// </value>
                public string image { get; set; }

                /// <summary>
                /// Gets or sets the replay.
                /// </summary>
                /// <value>
                /// The replay.
                /// </value>
                public string replay { get; set; }

                /// <summary>
                /// Gets or sets the information.
                /// </summary>
                /// <value>
                /// The information.
                /// </value>
                public string info { get; set; }
                /// <summary>
                /// Gets or sets the user.
                /// </summary>
                /// <value>
                /// The user.
                /// </value>
                public User user { get; set; }

                /// <summary>
                /// 成绩文本
                /// </summary>
                public string Recoder
                {
                    get
                    {
                        if (!string.IsNullOrWhiteSpace(info))
                        {
                            return info;
                        }
                        // With no server text, shows the time and steps, e.g. time 95 and step 40
                        // give "95秒(40步)".
                        return string.Format("{0}秒({1}步)", time, step);
                    }
                }
                public class User
                {
                    /// <summary>
                    /// Gets or sets the user_id.
                    /// </summary>
                    /// <value>
                    /// The user_id.
                    /// </value>
                    public int user_id { get; set; }

                    /// <summary>
                    /// Gets or sets the name.
                    /// </summary>
                    /// <value>
                    /// The name.
                    /// </value>
                    public string name { get; set; }

                    /// <summary>
                    /// Gets or sets the face.
                    /// </summary>
                    /// <value>
                    /// The face.
                    /// </value>
                    public string face { get; set; }

                    /// <summary>
                    /// Gets or sets the sex.
                    /// </summary>
                    /// <value>
                    /// The sex.
                    /// </value>
                    public int sex { get; set; }

                    /// <summary>
                    /// Gets or sets the loved_limit.
                    /// </summary>
                    /// <value>
                    /// The loved_limit.
                    /// </value>
                    public int loved_limit { get; set; }
                }
            }
        }
    }

    public class ApiGamePrizeMineItem
    {
        /// <summary>
        /// Redeemed card details come back as strings, expiry included.
        /// </summary>
        public class Result : ApiResult
        {
            public string card { get; set; }
            public string pass { get; set; }
            public string name { get; set; }
            public string expires { get; set; }
            public string value { get; set; }
        }
        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        public int time { get; set; }

        /// <summary>
        /// Gets or sets the step.
        /// </summary>
        /// <value>
        /// The step.
        /// </value>
        public int step { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the name of the play.
        /// </summary>
        /// <value>
        /// The name of the play.
        /// </value>
        public string play_name { get; set; }

        /// <summary>
        /// Gets or sets the type of the play.
        /// </summary>
        /// <value>
        /// The type of the play.
        /// </value>
        public int play_type { get; set; }

        /// <summary>
        /// Gets or sets the prize.
        /// </summary>
        /// <value>
        /// The prize.
        /// </value>
        public string prize { get; set; }

        public string Content
        {
            get
            {
                // Combines prize and show_date, e.g. "P(D)"; a null part becomes empty inside the
                // format.
                return string.Format("{0}({1})", prize, show_date);
            }
        }
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int id { get; set; }

        /// <summary>
        /// Gets or sets the event_id.
        /// </summary>
        /// <value>
        /// The event_id.
        /// </value>
        public int event_id { get; set; }

        /// <summary>
        /// Gets or sets the API.
        /// </summary>
        /// <value>
        /// The API.
        /// </value>
        public string api { get; set; }

        /// <summary>
        /// Gets or sets the expire_date.
        /// </summary>
        /// <value>
        /// The expire_date.
        /// </value>
        public string expire_date { get; set; }
        /// <summary>
        /// Display date from the service, kept apart from expire_date.
        /// </summary>
        public string show_date { get; set; }
    }



}
