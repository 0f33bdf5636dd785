/*
 * Links a user id to the last selected subdivision id.
 */
using System;

namespace ReportsWebServer.SharedDTO
{
    public class UserWebAppConfiguration
    {
        public Guid Id;

        public Guid LastSelectedSubdivisionId;

        public Guid UserId;
    }
}
