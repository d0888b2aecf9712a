// Local S3 stand-in for AWSFactory: runs s3rver (npm package, see package.json) on 127.0.0.1 with one
// bucket, and decodes the aws-chunked request bodies that the AWS SDK sends on PUT (x-amz-content-sha256
// STREAMING-...), which s3rver would otherwise store with their chunk headers.
// Usage: node s3.js <port> <data directory> <bucket>
'use strict';
const { Readable } = require('stream');
const S3rver = require('s3rver');

const [port, directory, bucket] = process.argv.slice(2);

// "<hex size>[;chunk-signature=...]\r\n<data>\r\n" ... "0;...\r\n" then optional trailers.
function decodeChunks(body) {
  const parts = [];
  let pos = 0;
  for (;;) {
    const eol = body.indexOf('\r\n', pos);
    if (eol < 0) throw new Error('malformed aws-chunked body');
    const size = parseInt(body.toString('latin1', pos, eol).split(';')[0], 16);
    if (!(size > 0)) return Buffer.concat(parts);
    parts.push(body.subarray(eol + 2, eol + 2 + size));
    pos = eol + 2 + size + 2;
  }
}

const server = new S3rver({ address: '127.0.0.1', port: Number(port), directory, silent: true,
  configureBuckets: [{ name: bucket }] });

server.middleware.unshift(async (ctx, next) => {
  const req = ctx.req;
  if (!String(req.headers['x-amz-content-sha256'] || '').startsWith('STREAMING-')) return next();
  const raw = [];
  for await (const piece of req) raw.push(piece);
  const body = decodeChunks(Buffer.concat(raw));
  req.headers['content-length'] = String(body.length);
  const encoding = String(req.headers['content-encoding'] || '').split(',').map(s => s.trim())
    .filter(s => s && s !== 'aws-chunked').join(',');
  if (encoding) req.headers['content-encoding'] = encoding; else delete req.headers['content-encoding'];
  ctx.req = Readable.from([body]);
  ctx.req.headers = req.headers;
  return next();
});

server.run().then(() => console.log(`S3 stand-in on 127.0.0.1:${port}, bucket ${bucket}`),
  err => { console.error(err); process.exit(1); });
