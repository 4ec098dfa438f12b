using System.Net.Http;
using System.Net.Http.Json;
using WelteLio.Shared.Models.Mail;

namespace WelteLio.Shared.Services.Mail;
