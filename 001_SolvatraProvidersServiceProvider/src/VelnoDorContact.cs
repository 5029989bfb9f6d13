/*
 * Builds a contact from a user XML element and exposes its details, fetching extra data through
 * the request handler only when it is first needed. The constructor reads the basic fields, the
 * avatar id and the calendar URL from the element it is given. It keeps that element as the detail
 * source only when it carries a ProfilePageUrl value. Otherwise the first read of Company,
 * JobTitle, Phone, MobilePhone, IsInternal or IMList calls GetUserDetails(Id) and caches the
 * result. The avatar picture is downloaded and loaded on first read of Avatar, then cached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace Solvatra.Providers.ServiceProviders.VelnoDor
{
    public class VelnoDorContact : SolvaTraContact
    {
        /// <summary>
        /// Detail element read by the properties below; null until it is fetched, unless the
        /// constructor accepted its own element.
        /// </summary>
        private XElement _userElement;
        /// <summary>
        /// Parsed IM entries, built once on first read of IMList.
        /// </summary>
        private IMInfo[] _imList;
        private readonly VelnoDorRequestHandler _requestHandler;
        /// <summary>
        /// Stays null when ProfilePicture is missing or empty, so Avatar then returns null without
        /// any request.
        /// </summary>
        private readonly string _avatarID;
        private Image _pictureImage;

        public override Image Avatar
        {
            get
            {
                // The image is cached only after a successful load, so a failed attempt is logged
                // and retried on the next read.
                if (_pictureImage == null && !String.IsNullOrEmpty(_avatarID))
                {
                    string localPath = null;

                    try
                    {
                        // RunAsync hands back an exception instead of throwing it; rethrowing lets
                        // the one catch below log download and file-load failures alike.
                        var exception = AsyncRunner.RunAsync(() =>
                                                                 {
                                                                     localPath =
                                                                         VelnoDorRequestHandler.GetAvatar(
                                                                             _avatarID);
                                                                 });

                        if (exception != null)
                        {
                            throw exception;
                        }

                        _pictureImage = Image.FromFile(localPath);
                    }
                    catch (Exception e)
                    {
                        LoggerManager.Logger.Warn("Unable to load avatar picture: {0}", e);
                    }
                }

                return _pictureImage;
            }
            // Assigned values are ignored; the picture always comes from _avatarID.
            set { }
        }

        /// <summary>
        /// Reading this may cause a request, so any detail property can be the one that triggers
        /// it.
        /// </summary>
        private XElement UserElement
        {
            get
            {
                if (_userElement == null)
                {
                    _userElement = _requestHandler.GetUserDetails(Id);
                }

                return _userElement;
            }
        }

        public bool IsInternal
        {
            get
            {
                // bool.Parse accepts only "true" or "false", in any letter case, so any other text
                // throws rather than defaulting to false.
                return bool.Parse(UserElement.GetElementVal("InternalUser"));
            }
        }

        public string Company
        {
            get
            {
                // A missing element yields an empty string, never null; JobTitle, Phone and
                // MobilePhone follow the same rule.
                var companyElement = UserElement.Element("Company");

                return companyElement != null
                           ? companyElement.Value
                           : string.Empty;
            }
        }

        public string JobTitle
        {
            get
            {
                var tmp = UserElement.Element("JobTitle");

                return tmp != null
                           ? tmp.Value
                           : string.Empty;
            }
        }

        public string Phone
        {
            get
            {
                var tmp = UserElement.Element("Phone");

                return tmp != null
                           ? tmp.Value
                           : string.Empty;
            }
        }

        public string MobilePhone
        {
            get
            {
                var tmp = UserElement.Element("MobilePhone");

                return tmp != null
                           ? tmp.Value
                           : string.Empty;
            }
        }

        /// <summary>
        /// Set once from SyncUrl on the constructor's element, not from the lazily fetched details.
        /// </summary>
        public string CalendarUrl
        {
            get;
            private set;
        }

        public IMInfo[] IMList
        {
            get
            {
                // An empty array, not null, is cached when the details have no IMList.
                if (_imList == null)
                {
                    _imList = ParseIMList();
                }

                return _imList;
            }
        }

        private IMInfo[] ParseIMList()
        {
            var lst = new List<IMInfo>();

            var imElements = UserElement.Element("IMList");
            if (imElements != null)
            {
                foreach (var imElement in imElements.Elements("IM"))
                {
                    var imInfo = new IMInfo();
                    imInfo.UserName = imElement.GetAttributeVal("userName");
                    imInfo.Link = imElement.GetElementVal("Link");

                    var type = imElement.GetAttributeVal("type");
                    // Matching is exact and case-sensitive, so "msn" falls to the default branch.
                    switch (type)
                    {
                        case "MSN":
                            imInfo.Service = IMService.MSN;
                            break;
                        case "Skype_phone":
                            imInfo.Service = IMService.SkypePhone;
                            break;

                        case "ICQ":
                            imInfo.Service = IMService.ICQ;
                            break;

                        case "Jabber":
                            imInfo.Service = IMService.Jabber;
                            break;

                        case "AIM":
                            imInfo.Service = IMService.AIM;
                            break;

                        case "Skype_chat":
                            imInfo.Service = IMService.SkypeChat;
                            break;

                        case "Yahoo":
                            imInfo.Service = IMService.Yahoo;
                            break;

                        default:
                            LoggerManager.Logger.Warn("Unrecognised chat service {0}. Please email support with a copy of this log entry.", type);
                            // Skipping the Add drops unknown services; without it they would be
                            // listed as SkypeChat, the enum's default value.
                            continue;
                    }

                    var status = imElement.GetElementVal("Status");

                    // A missing status or any text other than Online or Offline becomes Unknown.
                    switch (status)
                    {
                        case "Online":
                            imInfo.Status = IMStatus.Online;
                            break;

                        case "Offline":
                            imInfo.Status = IMStatus.Offline;
                            break;

                        default:
                            imInfo.Status = IMStatus.Unknown;
                            break;
                    }

                    lst.Add(imInfo);
                }
            }

            return lst.ToArray();
        }

        public VelnoDorContact(VelnoDorRequestHandler requestHandler, XElement userElement)
        {
            ArgChecker.AssertArgNotNull(requestHandler, "requestHandler");
            ArgChecker.AssertArgNotNull(userElement, "userElement");

            #region Parse the user element

            // Id must be set here because UserElement later passes it to GetUserDetails.
            Id = userElement.GetAttributeVal("id");
            Name = userElement.GetElementVal("Name");
            UserName = userElement.GetElementVal("Login");
            // Only one address is kept, always typed Other.
            Emails = new List<SolvaTraEmail>
                         {
                             new SolvaTraEmail(userElement.GetElementVal("Email"), SolvaTraEmailTypes.Other)
                         };

            Url = userElement.GetElementVal("ProfilePageUrl");

            var pictureElement = userElement.Element("ProfilePicture");
            // An empty ProfilePicture value counts as no picture.
            if (pictureElement != null && !String.IsNullOrEmpty(pictureElement.Value))
            {
                _avatarID = pictureElement.Value;
            }

            CalendarUrl = userElement.GetElementVal("SyncUrl");

            #endregion

            _requestHandler = requestHandler;

            // An element without a ProfilePageUrl value is treated as a summary, so the full
            // details are fetched later instead.
            if (userElement.ElementHasValue("ProfilePageUrl"))
            {
                _userElement = userElement;
            }
        }

        /// <summary>
        /// One chat account of the contact; entries are filled in by ParseIMList.
        /// </summary>
        public class IMInfo
        {
            public string UserName
            {
                get; set;
            }

            public IMService Service
            {
                get; set;
            }

            public string Link
            {
                get; set;
            }

            public IMStatus Status
            {
                get; set;
            }
        }

        /// <summary>
        /// SkypeChat is first, so it is the value of an unassigned Service.
        /// </summary>
        public enum IMService
        {
            SkypeChat,
            SkypePhone,
            MSN,
            ICQ,
            AIM,
            Jabber,
            Yahoo
        }

        public enum IMStatus
        {
            Online,
            Offline,
            Unknown
        }
    }
}
