/*
 * Projects the User entity into three views: a light profile, a full profile, and the
 * connected-user view, which also carries Step. The three mappers copy the same profile fields by
 * hand, with Role as its string form, so a new profile field must be added to each one. None of
 * them copies Password or VoteEnabled. List and page overloads wrap the single mappers and pass
 * null through.
 */
using Com.Brimedor.Domains.Dtos;
using Com.Brimedor.Domains.DTOs;
using Com.Brimedor.Domains.DTOs.Assemblers;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Models.Response;
using System.Collections.Generic;
using System.Linq;

namespace Com.Brimedor.Domains.DTOs.Assemblers
{
    public static class UserAssembler
    {
        public static UserLightDto ToUserLightDto(this User u)
        {
            if (u is null)
            {
                return null;
            }

            // Nested users in annotations, comments, contributors, notifications and article
            // people lists all use this light view, so a field added here reaches all those
            // responses. The full article view's Owner uses ToUserDto instead.
            return new UserLightDto
            {
                UserId = u.UserId,
                Firstname = u.Firstname,
                Lastname = u.Lastname,
                Title = u.Title,
                Biography = u.Biography,
                Bibliography = u.Bibliography,
                TrainingSchool = u.TrainingSchool,
                Organisation = u.Organisation,
                PhoneNumber = u.PhoneNumber,
                Email = u.Email,
                City = u.City,
                Country = u.Country,
                Department = u.Department,
                Avatar = u.Avatar,
                Role = u.Role.ToString()
            };
        }
        public static UserDto ToUserDto(this User u)
        {
            if (u is null)
            {
                return null;
            }

            return new UserDto
            {
                UserId = u.UserId,
                Firstname = u.Firstname,
                Lastname = u.Lastname,
                Title = u.Title,
                Biography = u.Biography,
                Bibliography = u.Bibliography,
                TrainingSchool = u.TrainingSchool,
                Organisation = u.Organisation,
                PhoneNumber = u.PhoneNumber,
                Email = u.Email,
                City = u.City,
                Country = u.Country,
                Department = u.Department,
                Avatar = u.Avatar,
                Role = u.Role.ToString()
            };
        }

        public static UserConnected ToUserConnectedDto(this User u)
        {
            if (u is null)
            {
                return null;
            }

            // Step is the only field this view adds over the other two.
            return new UserConnected
            {
                UserId = u.UserId,
                Firstname = u.Firstname,
                Lastname = u.Lastname,
                Title = u.Title,
                Biography = u.Biography,
                Bibliography = u.Bibliography,
                TrainingSchool = u.TrainingSchool,
                Organisation = u.Organisation,
                PhoneNumber = u.PhoneNumber,
                Email = u.Email,
                City = u.City,
                Country = u.Country,
                Department = u.Department,
                Avatar = u.Avatar,
                Role = u.Role.ToString(),
                Step = u.Step
            };
        }

        /// <summary>
        /// Deferred Select over ToUserDto. A page overload exists only for this full view, not for
        /// the light one.
        /// </summary>
        public static IEnumerable<UserDto> ToUserDto(this IEnumerable<User> j)
            => j?.Select(u => u.ToUserDto());


        public static IEnumerable<UserLightDto> ToUserLightDto(this IEnumerable<User> j)
            => j?.Select(u => u.ToUserLightDto());

        /// <summary>
        /// A null page gives null; otherwise each user is mapped with ToUserDto through
        /// PaginationResult.Map.
        /// </summary>
        public static PaginationResult<UserDto> ToUserDto(this PaginationResult<User> j)
            => j?.Map(u => u.ToUserDto());
    }
}
