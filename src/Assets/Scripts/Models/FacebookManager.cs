using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using IdleEngine.Models;
using PlayFab;
using UnityEngine;

namespace IdleEngine.Modules
{
    public class FacebookManager : Singleton<FacebookManager>
    {
        private static readonly string[] ReadPermissions = { "public_profile", "user_friends" };
        private const string PictureQuery = "/picture?type=square&width=128&height=128";

        public event Action OnFacebookLogin;

        private string _playerFullName;
        private Sprite _playerProfilePhoto;

        public bool IsLoggedInToFacebook()
        {
            return FB.IsLoggedIn;
        }

        public string PlayerFullName()
        {
            return FB.IsLoggedIn ? _playerFullName : null;
        }

        public Sprite PlayerProfilePhoto()
        {
            return FB.IsLoggedIn ? _playerProfilePhoto : null;
        }

        public void LoginToFacebook(Action<bool, PlayFabError, string> callback)
        {
            FB.LogInWithReadPermissions(ReadPermissions, (ILoginResult result) =>
            {
                if (!FB.IsLoggedIn || result.Cancelled || !string.IsNullOrEmpty(result.Error))
                {
                    EditorLog.Log("Facebook login failed: " + (result.Cancelled ? "cancelled" : result.Error));
                    if (callback != null)
                    {
                        callback(false, null, null);
                    }
                    return;
                }

                string accessToken = AccessToken.CurrentAccessToken.TokenString;
                LoadPlayerProfile();
                if (OnFacebookLogin != null)
                {
                    OnFacebookLogin();
                }
                if (callback != null)
                {
                    callback(true, null, accessToken);
                }
            });
        }

        public void ShareToFacebook(string url, string message, Action<bool> callback)
        {
            FB.ShareLink(new Uri(url), string.Empty, message, null, (IShareResult result) =>
            {
                if (callback != null)
                {
                    callback(!result.Cancelled && string.IsNullOrEmpty(result.Error));
                }
            });
        }

        public void GetFacebookProfileInfo(List<FriendData> friends, Action<bool> callback)
        {
            if (!FB.IsLoggedIn)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            StartCoroutine(LoadProfileInfo(friends, callback));
        }

        public void LoadProfilePhotos()
        {
            if (FB.IsLoggedIn && FriendManager.instance.allFriends != null)
            {
                StartCoroutine(DownloadImages(new List<FriendData>(FriendManager.instance.allFriends.Values)));
            }
        }

        public IEnumerator DownloadImages(List<FriendData> friends)
        {
            if (!FB.IsLoggedIn)
            {
                yield break;
            }
            for (int i = 0; i < friends.Count; i++)
            {
                FriendData friend = friends[i];
                string facebookId = friend.GetFacebookId();
                if (friend.profilePhoto != null || string.IsNullOrEmpty(facebookId))
                {
                    continue;
                }

                bool done = false;
                FB.API("/" + facebookId + PictureQuery, HttpMethod.GET, (IGraphResult result) =>
                {
                    if (result.Texture != null)
                    {
                        friend.profilePhoto = SpriteFromTexture(result.Texture);
                    }
                    done = true;
                });
                while (!done)
                {
                    yield return null;
                }
            }
        }

        private IEnumerator LoadProfileInfo(List<FriendData> friends, Action<bool> callback)
        {
            bool success = true;
            for (int i = 0; i < friends.Count; i++)
            {
                FriendData friend = friends[i];
                string facebookId = friend.GetFacebookId();
                if (string.IsNullOrEmpty(facebookId))
                {
                    continue;
                }

                bool done = false;
                FB.API("/" + facebookId + "?fields=name", HttpMethod.GET, (IGraphResult result) =>
                {
                    object name;
                    if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary != null && result.ResultDictionary.TryGetValue("name", out name))
                    {
                        friend.SetTag("facebookName", name as string);
                    }
                    else
                    {
                        success = false;
                    }
                    done = true;
                });
                while (!done)
                {
                    yield return null;
                }
            }
            if (callback != null)
            {
                callback(success);
            }
        }

        private void LoadPlayerProfile()
        {
            FB.API("/me?fields=name", HttpMethod.GET, (IGraphResult result) =>
            {
                object name;
                if (string.IsNullOrEmpty(result.Error) && result.ResultDictionary != null && result.ResultDictionary.TryGetValue("name", out name))
                {
                    _playerFullName = name as string;
                }
            });
            FB.API("/me" + PictureQuery, HttpMethod.GET, (IGraphResult result) =>
            {
                if (result.Texture != null)
                {
                    _playerProfilePhoto = SpriteFromTexture(result.Texture);
                }
            });
        }

        private static Sprite SpriteFromTexture(Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
