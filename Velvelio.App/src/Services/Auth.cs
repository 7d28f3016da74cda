/*
 * Keeps the single logged-in user's identity in static state and answers authentication and
 * authorization questions about that user. Login loads the user and checks the password against
 * the stored BCrypt hash. It then hands over to ForceLoginAs, which records the id, primes a
 * 30-second user cache and announces the change through the default weak-reference messenger.
 * User() serves that cache and reloads from the database once it expires. The Can and Authorize
 * gates pass User() to a policy delegate, so both need someone logged in.
 */
using BCrypt.Net;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Exceptions;
using Velvelio.App.Messages;
using Velvelio.App.Models;
using Velvelio.App.Policies;
using Velvelio.Database.Eloquent;
using System;

#nullable enable

namespace Velvelio.App.Services
{
    public static class Auth
    {
        public delegate bool PolicyMethod(IAuthorizable user);
        public delegate bool PolicyMethod<TModel>(IAuthorizable user, TModel model);

        /// <summary>
        /// Zero means nobody is logged in, and every check of the login state compares against it.
        /// </summary>
        private static long loggedUserId = 0;
        private static User? cachedUser = null;
        private static DateTime cacheExpiration = DateTime.Now;
        private static readonly TimeSpan cacheDuration = TimeSpan.FromSeconds(30);

        public static User User()
        {
            if (loggedUserId == 0)
            {
                throw new NotAuthenticatedException();
            }

            // Reloads when Logout cleared the cache or its 30 seconds have passed, so changes to
            // the user row show up within that window.
            if (cachedUser == null || cacheExpiration <= DateTime.Now)
            {
                cachedUser = LoadUser(loggedUserId);
                cacheExpiration = DateTime.Now.Add(cacheDuration);
            }

            return cachedUser!;
        }


        public static bool IsAuthenticated()
        {
            return loggedUserId != 0;
        }

        public static long UserId()
        {
            return loggedUserId;
        }

        public static bool Login(long userId, string password, bool sendLoginMessage = true)
        {
            User user = LoadUser(userId);

            if (!VerifyPassword(user, password))
            {
                return false;
            }


            ForceLoginAs(user, sendLoginMessage);

            return true;
        }

        private static User LoadUser(long userId)
        {
            User user = Models.User.Find(userId);

            // LoadUser throws rather than returning null, so Login and VerifyPassword(int) fail
            // with an exception for an unknown id instead of returning false.
            if (user == null)
            {
                throw new System.InvalidOperationException("User not found");
            }

            return user;
        }

        public static bool VerifyPassword(User user, string password)
        {
            return BCrypt.Net.BCrypt.Verify(password, user.Password, false, BCrypt.Net.HashType.SHA384);
        }

        public static bool VerifyPassword(int userId, string password)
        {
            var user = LoadUser(userId);

            return VerifyPassword(user, password);
        }

        public static string Hash(string password)
        {
            return BCrypt.Net.BCrypt.HashPassword(password);
        }

        public static bool IsLoggedIn { get => loggedUserId != 0; }

        public static bool Logout(bool sendLogoutMessage = true)
        {
            if (loggedUserId == 0)
            {
                return false;
            }

            // Captured before clearing so the logout message can still carry the user object last
            // held in the cache.
            var loggedUser = cachedUser;

            loggedUserId = 0;
            cachedUser = null;

            if (sendLogoutMessage)
            {
                WeakReferenceMessenger.Default.Send(new LogoutMessage(loggedUser));
            }


            return true;
        }

        public static void ForceLoginAs(User? user, bool sendLoginMessage = true)
        {
            // Switching users goes through Logout with its default argument, so a logout message
            // for the previous user is sent before the login message for the new one.
            if (IsLoggedIn) Logout();
            cachedUser = user;
            loggedUserId = user.Id;
            cacheExpiration = DateTime.Now.Add(cacheDuration);

            if (sendLoginMessage)
            {
                WeakReferenceMessenger.Default.Send(new LoginMessage(user));
            }
        }

        public static void Authorize(PolicyMethod gateMethod)
        {

            if (!Can(gateMethod))
            {
                throw new UnauthorizedException();
            }
        }

        public static void Authorize<TModel>(PolicyMethod<TModel> gateMethod, TModel model)
        {

            if (!Can(gateMethod, model))
            {
                throw new UnauthorizedException();
            }
        }

        public static bool Can(PolicyMethod gateMethod)
        {
            // Calls User(), so with nobody logged in this throws NotAuthenticatedException instead
            // of returning false.
            return gateMethod(User());
        }

        public static bool Can<TModel>(PolicyMethod<TModel> gateMethod, TModel model)
        {

            return gateMethod(User(), model);
        }
    }
}
