using System.Net.Http;
using System.Net.Http.Json;
using WelteLio.Shared.Models.Notificator;

namespace WelteLio.Shared.Services.Notificator;
